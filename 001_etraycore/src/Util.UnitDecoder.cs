namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Tells the unit variants apart from the configured unit type and voltages
        /// (Settings.UnitSettings), e.g. a SmartThump with 25 kV thumping voltage.
        /// </summary>
        public static class UnitDecoder
        {
            private static Settings.UnitConfig config
            {
                get { return SettingsSingleton.getInstance().UnitSettings; }
            }

            /// <summary>
            /// False until a unit type has been configured.
            /// </summary>
            public static bool isConfigured()
            {
                return config.UnitType != Const.UnitType.UN_NONE;
            }

            public static bool isEZRestore()
            {
                return config.UnitType == Const.UnitType.UN_EZRestore;
            }

            private static bool isEZThumpFamily(Settings.UnitConfig c)
            {
                return c.UnitType == Const.UnitType.UN_EZThump
                    || c.UnitType == Const.UnitType.UN_EZThump_V2
                    || c.UnitType == Const.UnitType.UN_EZThump_V3;
            }

            /// <summary>
            /// Any EZThump generation built for 4 kV.
            /// </summary>
            public static bool isEZThump4()
            {
                Settings.UnitConfig c = config;
                return isEZThumpFamily(c) && c.Voltage == 4;
            }

            public static bool isEZThumpV2_3KV_Dual()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_EZThump_V2 && c.Voltage == 3 && c.DualStage;
            }

            public static bool isEZThumpV3_3KV_Dual()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_EZThump_V3 && c.Voltage == 3 && c.DualStage;
            }

            /// <summary>
            /// The 5 kV MThump without a second stage.
            /// </summary>
            public static bool isMThump5_SingleStage()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_MThump && c.Voltage == 5 && !c.DualStage;
            }

            /// <summary>
            /// First-generation SmartThump with 5 kV hipot voltage (4 or 5 kV thumping).
            /// </summary>
            public static bool isSmartThump5()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_SmartThump && c.HiVoltage == 5;
            }

            /// <summary>
            /// First-generation SmartThump with 16 kV thumping voltage (16 or 20 kV hipot).
            /// </summary>
            public static bool isSmartThump16()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_SmartThump && c.ThVoltage == 16;
            }

            /// <summary>
            /// First-generation SmartThump with 25 kV thumping voltage (30 kV hipot).
            /// </summary>
            public static bool isSmartThump25()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_SmartThump && c.ThVoltage == 25;
            }

            /// <summary>
            /// Second-generation SmartThump with 20 kV hipot and 16 kV thumping voltage.
            /// </summary>
            public static bool isSmartThump16_20V2()
            {
                Settings.UnitConfig c = config;
                return c.UnitType == Const.UnitType.UN_SmartThump_V2 && c.HiVoltage == 20 && c.ThVoltage == 16;
            }

            /// <summary>
            /// The TDR-only unit of the 3050 type, also used for the 3090.
            /// </summary>
            public static bool isTDR3050_3090()
            {
                return config.UnitType == Const.UnitType.UN_TDR3050;
            }

            public static bool isTDR3060()
            {
                return config.UnitType == Const.UnitType.UN_TDR3060;
            }
        }
    }
}
