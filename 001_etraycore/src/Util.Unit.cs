using System.Collections.Generic;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Voltage and current limits of the configured unit.
        /// </summary>
        public static class Unit
        {
            /// <summary>
            /// Highest thumping (surge) voltage in kV: the thumping voltage on units that have
            /// one of their own, otherwise the unit voltage.
            /// </summary>
            public static double MaxThumpVoltage
            {
                get
                {
                    Settings.UnitConfig c = SettingsSingleton.getInstance().UnitSettings;
                    return c.ThVoltage > 0 ? c.ThVoltage : c.Voltage;
                }
            }

            /// <summary>
            /// Start voltage in kV of the voltage pickers when the measurement voltage is not set
            /// automatically.
            /// </summary>
            public static double MeasurementVoltageManual()
            {
                return new DefaultVoltageManualStrategy().getMeasurementVoltageManualKV();
            }

            /// <summary>
            /// Current limit in mA that bounds the resistance the hipot test can show at the given
            /// voltage: on the single-stage MThump5 the limit of the HVPS range the voltage falls
            /// in, elsewhere the unit's maximum output current.
            /// </summary>
            public static double MaxCurrentForHipotResistorValue(double referenceVoltageKV)
            {
                Settings.UnitConfig c = SettingsSingleton.getInstance().UnitSettings;
                if (UnitDecoder.isMThump5_SingleStage())
                {
                    Settings.UnitConfig.HVPSRange range = HVPS.isConsideredLowRange(referenceVoltageKV)
                        ? Settings.UnitConfig.HVPSRange.Low
                        : Settings.UnitConfig.HVPSRange.Full;
                    KeyValuePair<short, short> currentAndVoltage = c.HVPSCurrentAndVoltageForRange(range);
                    if (currentAndVoltage.Key > 0)
                    {
                        return currentAndVoltage.Key;
                    }
                }
                return c.MaxCurrentOutputMilliamps;
            }

            /// <summary>
            /// True when the unit captures with the multishot board.
            /// </summary>
            public static bool hasMultishotBoard()
            {
                return SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT;
            }
        }
    }
}
