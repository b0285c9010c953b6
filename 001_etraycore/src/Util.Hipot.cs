namespace etray_core
{
    public static partial class Util
    {
        public static class Hipot
        {
            /// <summary>
            /// Highest hipot test voltage in kV: the unit voltage (the hipot voltage on
            /// SmartThumps).
            /// </summary>
            public static double MaxVoltage
            {
                get { return SettingsSingleton.getInstance().UnitSettings.Voltage; }
            }
        }
    }
}
