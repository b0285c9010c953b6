/*
 * Returns two fixed trace folders, old and new, each ending in a backslash so file names append
 * directly.
 */
using System;

namespace etray_core
{
    public class PicoCOMTracePathDirectory : TracePathDirectory
    {
        public String getOldTracePath()
        {
            return @"\FFSDISK\Program Files\etray\Traces\";
        }

        public String getNewTracePath()
        {
            return @"\SDCard\Traces\";
        }
    }
}
