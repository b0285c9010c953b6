namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Limits and switch positions of burning.
        /// </summary>
        public static class Burning
        {
            /// <summary>
            /// Highest burning voltage in kV: the unit voltage (the hipot voltage on SmartThumps).
            /// </summary>
            public static double MaxVoltage
            {
                get { return SettingsSingleton.getInstance().UnitSettings.Voltage; }
            }

            public static class RequiredSwitchPosition
            {
                /// <summary>
                /// Burning works without the surge capacitors: units with a bypass switch need it
                /// (Const.STATE_CAPBYPASS_POS), the others the serial position
                /// (Const.STATE_SER_POS).
                /// </summary>
                public static int CapSwitch()
                {
                    if (SettingsSingleton.getInstance().UnitSettings.HasCapBypassSwitch)
                    {
                        return Const.STATE_CAPBYPASS_POS;
                    }
                    return Const.STATE_SER_POS;
                }
            }
        }
    }
}
