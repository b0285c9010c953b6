/*
 * Returns the active trace directory path. The new path is used only when the migration status,
 * built from the same directory object, reports completion and an SD card is available; otherwise
 * the old path is returned. Both checks run again on every call.
 */
namespace etray_core
{
    public class TracePathStrategy : ITracePathStrategy
    {
        protected TracePathDirectory _tracePathDirectory;
        protected TraceMigrationStatus _traceMigrationStatus;

        public TracePathStrategy(TracePathDirectory tracePathDirectory)
        {
            _tracePathDirectory = tracePathDirectory;
            _traceMigrationStatus = new TraceMigrationStatus(_tracePathDirectory);
        }

        public string getActiveTracePath()
        {
            if (_traceMigrationStatus.migrationComplete() && Util.isSDCardAvailable())
                return _tracePathDirectory.getNewTracePath();
            else
                return _tracePathDirectory.getOldTracePath();
        }
    }
}
