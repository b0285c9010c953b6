/*
 * Holds one settings table row and serialises it as a ';'-separated line that the scrolling tables
 * split into fields.
 */
using System;

using System.IO;

namespace etray_core
{
    public class TableRowSettings // Format: <P-Flag (Y or N)> ;<ValeLeft (optional)>;<ValueRight (optional)>
    {
        private bool isEditable;
        private String[] value;

        public bool IsEditable
        { get { return isEditable; } set { isEditable = value; } }
        
        public String[] Value
        { get { return this.value; } set { this.value = value; } }

        
        /// <summary>
        /// Writes the flag and then each value prefixed with ';'. For example, editable with
        /// {"A","B"} gives "Y;A;B", and a null or empty Value gives just "Y" or "N".
        /// </summary>
        public override string ToString()
        {
            StringWriter sw = new StringWriter();

            sw.Write(IsEditable ? "Y" : "N");
            if (value != null && value.Length > 0)
            {
                foreach (String v in value)
                {
                    sw.Write(";");
                    sw.Write(v);
                }
            }
            return sw.ToString();
        }


    }
}
