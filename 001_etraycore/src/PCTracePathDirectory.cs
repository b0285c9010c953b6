/*
 * Builds trace folder paths under the process's current working directory at call time, each
 * ending in a backslash.
 */
using System.IO;

namespace etray_core
{
    public class PCTracePathDirectory : TracePathDirectory
    {
        public string getOldTracePath()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), "Traces\\");
        }

        public string getNewTracePath()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), "SDCard\\Traces\\");
        }
    }
}
