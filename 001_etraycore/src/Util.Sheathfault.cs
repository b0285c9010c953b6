namespace etray_core
{
    public static partial class Util
    {
        public static class Sheathfault
        {
            /// <summary>
            /// Highest sheath fault test voltage in kV, from the sheath voltage limits of the
            /// unit.
            /// </summary>
            public static double MaxVoltage
            {
                get { return SettingsSingleton.getInstance().UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage(); }
            }
        }
    }
}
