/*
 * Loads a cable list from an XML file into a tree of objects. CableListFileReader opens the file
 * as UTF-8 and passes it to XmlParser. XmlParser calls back into CableListParser for element
 * starts, content, attributes and ends. The parser keeps a stack of objects still being built.
 * Each known start element pushes a new object, and the matching end pops it and attaches it to
 * the object now on top. The result is a CableList holding its ListDef of ColumnDefs and its
 * CableDefs, each with its CableAttrs and Velocity. The caller reads the finished CableList from
 * the parser after parse returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using etray_core.parser;
using System.Globalization;

namespace etray_core
{
    /// <summary>
    /// The CableListFileReader can be used to read an etray2 cablelist file.
    /// </summary>
    public class CableListFileReader
    {
        /// <summary>
        /// Builds the path from the configured cable list directory and the given name without
        /// checking that the file exists. Only XmlParseException is turned into null, so other
        /// exceptions, such as one for a missing file, reach the caller.
        /// </summary>
        public CableList readCableList(string file)
        {
            FileInfo clf = new FileInfo(SettingsSingleton.getInstance().CableListPath + "/" + file);
            return this.parse(clf);
        }

        /// <summary>
        /// Returns null for a null or missing file instead of trying to parse it.
        /// </summary>
        public CableList readCableList(FileInfo fi)
        {
            if (fi == null) { return null; }
            if (!fi.Exists) { return null; }
            return this.parse(fi);
        }

        /// <summary>
        /// Returns null when the parser raises XmlParseException. It also returns null when the
        /// input has no closing cablelist element, because CableList is only assigned there.
        /// </summary>
        private CableList parse(FileInfo fi)
        {
            StreamReader sr = null;

            try
            {
                XmlParser xp = new XmlParser();
                CableListParser clp = new CableListParser();
                sr = new StreamReader(fi.FullName, Encoding.UTF8);
                xp.parse(sr, clp, false);
                return clp.CableList;
            }
            catch (XmlParseException)
            {
                return null;
            }
            finally
            {
                // Close is wrapped so that an error while closing does not replace the result of
                // the try block. This also covers a null reader, which is left when the
                // StreamReader constructor failed.
                try
                {
                    sr.Close();
                }
                catch (Exception) { }
            }
        }
    }

    /// <summary>
    /// The CableListParser is an XmlParserHandler to read an etray2 cablelist xml-stream
    /// and stores the read data in a CableList-object.
    /// </summary>
    class CableListParser : XmlParserHandler
    {
        /// <summary>
        /// Set only when the outermost cablelist element closes, and null until then.
        /// </summary>
        public CableList CableList
        {
            get;
            set;
        }        
              
        /// <summary>
        /// Pushes a new object for each recognised element name. Other elements push nothing, so
        /// their content and attributes apply to whatever object is already on top.
        /// </summary>
        public void startElement(string name)
        {
            switch (name)
            {
                case "cablelist":
                    os.Push(new CableList());
                    break;
                case "tabledef":
                    os.Push(new ListDef());
                    break;
                case "column":
                    os.Push(new ColumnDef());
                    break;
                case "cable":
                    os.Push(new CableDef());
                    break;
                case "attr":
                    os.Push(new CableAttr());
                    break;
                case "velocity":
                    os.Push(new Velocity());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pops the finished object and attaches it to its parent, which must now be on top.
        /// Tabledef and cable attach to a CableList, column to a ListDef, and attr and velocity to
        /// a CableDef. Any other nesting fails with an InvalidCastException.
        /// </summary>
        public void endElement(string name)
        {
            switch (name.ToLower()) //Case-insensitive
            {
                case "cablelist":
                    // The root has no parent to attach to, so it becomes the parser's result.
                    this.CableList = (CableList)os.Pop();
                    break;
                case "tabledef":
                    ListDef ld = (ListDef)os.Pop();
                    ((CableList)os.Peek()).CableListDef = ld;
                    break;
                case "column":
                    ColumnDef cd = (ColumnDef)os.Pop();
                    ((ListDef)os.Peek()).Columns.Add(cd);
                    break;
                case "attr":
                    CableAttr attr = (CableAttr)os.Pop();
                    ((CableDef)os.Peek()).addCableAttr(attr);
                    break;
                case "cable":
                    CableDef cable = (CableDef)os.Pop();
                    ((CableList)os.Peek()).Cables.Add(cable);
                    break;
                case "velocity":
                    Velocity velt = (Velocity)os.Pop();
                    ((CableDef)os.Peek()).CableVelocity = velt;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the attr and column cases check the type on top of the stack. The value and unit
        /// cases assume a Velocity is there, as it is inside a velocity element.
        /// </summary>
        public void elementContent(string name, string content)
        {
            switch (name)
            {
                case "attr":
                    if (os.Peek() is CableAttr) { ((CableAttr)os.Peek()).Value = content; }
                    break;
                case "column":
                    if (os.Peek() is ColumnDef) { ((ColumnDef)os.Peek()).Value = content; }
                    break;
                case "value":
                    // Parsed with the invariant culture, so "1.5" reads as 1.5 whatever the device
                    // locale. Text that does not parse gives 1.0.
                    try
                    {
                        ((Velocity)os.Peek()).Value = Double.Parse(content, CultureInfo.InvariantCulture.NumberFormat);
                    }
                    catch (Exception)
                    {
                        ((Velocity)os.Peek()).Value = 1.0;
                    }
                    break;
                case "unit":
                    try
                    {
                        // Matched after lowercasing, so "M/µs" also gives Meter. An unknown unit
                        // leaves Unit unchanged. An exception, such as one from null content, sets
                        // Feet.
                        switch (content.ToLower())
                        {
                            case "feet/µs":
                                ((Velocity)os.Peek()).Unit = Settings.MeasuringUnit.Feet;
                                break;
                            case "m/µs":
                                ((Velocity)os.Peek()).Unit = Settings.MeasuringUnit.Meter;
                                break;
                            case "meter/µs":
                                ((Velocity)os.Peek()).Unit = Settings.MeasuringUnit.Meter;
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        ((Velocity)os.Peek()).Unit = Settings.MeasuringUnit.Feet;
                    }
                    break;
            }
        }

        /// <summary>
        /// Routes by attribute name and by the type of the object on top of the stack. attrName
        /// only reaches a ColumnDef, name reaches a CableAttr or CableList, and version reaches a
        /// CableList. Any other pair is ignored.
        /// </summary>
        public void attribute(string name, string attributeName, string content)
        {
            if (attributeName.Equals("attrName") && os.Peek() is ColumnDef)
            {
                ((ColumnDef)os.Peek()).AttrName = content;
            }
            else if (attributeName.Equals("name") && os.Peek() is CableAttr)
            {
                ((CableAttr)os.Peek()).Name = content;
            }
            else if (attributeName.Equals("name") && os.Peek() is CableList)
            {
                ((CableList)os.Peek()).Name = content;
            }
            else if (attributeName.Equals("version") && os.Peek() is CableList)
            {
                ((CableList)os.Peek()).Version = content;
            }
        }
        /// <summary>
        /// Holds the objects of the recognised elements that are still open, innermost on top. All
        /// four callbacks share it.
        /// </summary>
        private Stack<Object> os = new Stack<Object>();
    }    

    public class CableAttr
    {
        public String Name
        {
            get;
            set;
        }

        public String Value
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute's value, as the cable list rows show it.
        /// </summary>
        public override String ToString()
        {
            return Value;
        }
    }

    public class CableDef
    {        
        private Dictionary<String, CableAttr> attr = new Dictionary<String, CableAttr>();

        /// <summary>
        /// Ignores null or nameless attributes. A later attribute with the same name replaces the
        /// earlier one, so the last one in the file wins.
        /// </summary>
        public void addCableAttr(CableAttr ca)
        {
            if (ca == null) { return; }
            if (ca.Name == null) { return; }
            if (attr.ContainsKey(ca.Name)) { attr.Remove(ca.Name); }
            attr.Add(ca.Name, ca);
        }

        /// <summary>
        /// Returns null when no attribute has that name.
        /// </summary>
        public CableAttr getCableAttr(String name)
        {
            if (attr.ContainsKey(name)) { return attr[name]; }

            return null;
        }

        public Velocity CableVelocity
        {
            get;
            set;
        }
    }

    public class CableList
    {
        /// <summary>
        /// Cables starts empty so the parser can add to it. CableListDef stays null when the file
        /// has no tabledef.
        /// </summary>
        public CableList()
        {
            this.Cables = new List<CableDef>();
        }

        public String Name
        {
            get;
            set;
        }

        public String Version
        {
            get;
            set;
        }

        public ListDef CableListDef
        {
            get;
            set;
        }

        public List<CableDef> Cables
        {
            get;
            set;
        }
    }

    public class ListDef
    {
        /// <summary>
        /// Columns starts empty so the parser can add ColumnDefs to it.
        /// </summary>
        public ListDef()
        {
            this.Columns = new List<ColumnDef>();
        }

        public List<ColumnDef> Columns
        {
            get;
            set;
        }
    }

    public class ColumnDef
    {
       public String AttrName
        {
            get;
            set;
        }

        public String Value
        {
            get;
            set;
        }
    }

    public class Velocity
    {
        public Double Value
        {
            get;
            set;
        }

        /// <summary>
        /// Values in Meter are returned unchanged. Any other unit is converted with
        /// Util.FeetInMeter and rounded to one decimal place.
        /// </summary>
        public Double getValueInMeterPerMicroSecond()
        {
            if (this.Unit == Settings.MeasuringUnit.Meter) { return this.Value; }
            else { return Math.Round(Util.FeetInMeter(this.Value), 1); }
        }

        public Settings.MeasuringUnit Unit
        {
            get;
            set;
        }
    }   
}
