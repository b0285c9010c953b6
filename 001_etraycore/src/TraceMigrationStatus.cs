/*
 * Reports migration as complete once the old trace directory no longer exists. Directory.Exists
 * also returns false for a null or invalid path and for a directory the process cannot access, so
 * those cases also count as complete.
 */
using System;
using System.IO;

namespace etray_core
{
    public  class TraceMigrationStatus
    {
        protected TracePathDirectory _tracePathDirectory;

        public TraceMigrationStatus(TracePathDirectory tracePathDirectory)
        {
            _tracePathDirectory = tracePathDirectory;
        }

        public Boolean migrationComplete()
        {
            if (Directory.Exists(_tracePathDirectory.getOldTracePath()))
            {
                return false;
            }
            return true;
        }
    }
}
