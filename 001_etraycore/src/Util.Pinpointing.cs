namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Switch positions thumping (pinpointing) needs.
        /// </summary>
        public static class Pinpointing
        {
            public static class RequiredSwitchPosition
            {
                /// <summary>
                /// Position flag of the capacitor switch for a thumping voltage: parallel
                /// (Const.STATE_PAR_POS) when the voltage fits the low range, serial
                /// (Const.STATE_SER_POS) otherwise; 0 (nothing required) on units without a
                /// serial/parallel switch.
                /// </summary>
                public static int CapSwitch(double voltageKV)
                {
                    Settings.UnitConfig c = SettingsSingleton.getInstance().UnitSettings;
                    if (!c.HasSwitchSerialParallel && !UnitDecoder.isMThump5_SingleStage())
                    {
                        return 0;
                    }
                    return HVPS.isConsideredLowRange(voltageKV) ? Const.STATE_PAR_POS : Const.STATE_SER_POS;
                }
            }
        }
    }
}
