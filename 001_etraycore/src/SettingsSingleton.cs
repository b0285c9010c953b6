namespace etray_core
{
    /// <summary>
    /// Holds one process-wide Settings, loaded on first use and replaceable through setInstance or
    /// makeNull.
    /// </summary>
    public class SettingsSingleton
    {
        private Settings _settings;
        public SettingsSingleton(Settings settings)
        {
            _settings = settings;
        }
        private static readonly object m_Lock = new object();
        private static Settings m_Instance;
        private static Settings m_Loading;
        /// <summary>
        /// After makeNull, the next getInstance builds a fresh Settings and loads it again.
        /// </summary>
        public static void makeNull()
        {
            lock (m_Lock)
            {
                m_Instance = null;
            }
        }
        public static Settings getInstance()
        {
            // Double-checked locking means the load runs once even when threads race on first
            // access.
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        // load() asks for the settings again on this thread (Util.UnitDecoder) and
                        // gets the instance being loaded; other threads wait here until it is loaded.
                        if (m_Loading != null)
                        {
                            return m_Loading;
                        }
                        try
                        {
                            m_Loading = new Settings();
                            m_Loading.load();
                            m_Instance = m_Loading;
                        }
                        finally
                        {
                            m_Loading = null;
                        }
                    }
                }
            }
            return m_Instance;
        }
        public static void setInstance(Settings s)
        {
            lock (m_Lock)
            {
                m_Instance = s;
            }
        }

        /// <summary>
        /// The unit configuration of the wrapped settings.
        /// </summary>
        public Settings.UnitConfig UnitSettings
        {
            get { return _settings.UnitSettings; }
        }

        /// <summary>
        /// A Settings stands for its wrapper, so the instance from getInstance() can be held as a
        /// SettingsSingleton.
        /// </summary>
        public static implicit operator SettingsSingleton(Settings settings)
        {
            return settings == null ? null : settings.SettingsSingleton;
        }

        /// <summary>
        /// Length units of Settings.MeasuringUnit under the names the callers use.
        /// </summary>
        public static class enumMeasuringUnitLength
        {
            public const Settings.MeasuringUnit METER = Settings.MeasuringUnit.Meter;
        }
    }
}
