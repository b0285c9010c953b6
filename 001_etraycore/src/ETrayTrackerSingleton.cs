namespace etray_core
{
    /// <summary>
    /// Singleton to be thread-safe because it's used
    /// to track the ETray updates in an auto-update event handler, which
    /// is executed by a background thread.
    /// </summary>
    public class ETrayTrackerSingleton
    {
        protected static EtrayTracker _instance;
        protected static object _instanceLock = new object();

        public static EtrayTracker getInstance()
        {
            // The outer check avoids taking the lock once the tracker exists; the inner check
            // stops two threads from both creating and loading one.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new EtrayTracker();
                        _instance.load();
                    }
                }
            }

            return _instance;
        }

        public static void setInstance(EtrayTracker et)
        {
            // Setting null clears the tracker, and the next getInstance call creates and loads a
            // fresh one.
            lock (_instanceLock)
            {
                _instance = et;
                if (_instance != null)
                {
                    _instance.load();
                }
            }
        }
    }
}
