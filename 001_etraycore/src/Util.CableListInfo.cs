using System.IO;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// A cable list file found in a folder: its file name, full path and the name the list
        /// declares.
        /// </summary>
        public class CableListInfo
        {
            public CableListInfo(FileInfo file, string name)
            {
                FileName = file.Name;
                FullName = file.FullName;
                Name = string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(file.Name) : name;
            }

            /// <summary>
            /// File name without folder, as Settings.SelectedCableListFile holds it.
            /// </summary>
            public string FileName { get; private set; }

            public string FullName { get; private set; }

            /// <summary>
            /// Name of the list (its "name" attribute, else the file name without extension).
            /// </summary>
            public string Name { get; private set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
