namespace etray_core
{
    /// <summary>
    /// One charge monitor logger for the whole program; thread-safe, because the charge monitor
    /// writes from its timer threads.
    /// </summary>
    public static class ChargeMonitorLoggerSingleton
    {
        private static ChargeMonitorLogger _instance;
        private static readonly object _instanceLock = new object();

        public static ChargeMonitorLogger getInstance()
        {
            // The outer check avoids taking the lock once the logger exists.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new ChargeMonitorLogger();
                    }
                }
            }

            return _instance;
        }
    }
}
