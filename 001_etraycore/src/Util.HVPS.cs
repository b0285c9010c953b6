namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// The high-voltage power supply: which of its two ranges a voltage needs, and the
        /// monitor of its reference voltage (URef) after HV is switched on.
        /// </summary>
        public static partial class HVPS
        {
            /// <summary>
            /// Result of the reference check. The screens use different names for the same
            /// finding (reference below what the unit was calibrated to), so those names are
            /// aliases of UrefLessThanExpected.
            /// </summary>
            public enum URefStatus
            {
                Valid = 0,
                Overtemp = 1,
                UrefLessThanExpected = 2,
                Failure = UrefLessThanExpected,
                Fault = UrefLessThanExpected,
                Verstimmt = UrefLessThanExpected
            }

            /// <summary>
            /// Steps of the URef monitor: Idle before Start, Settling while the reference
            /// settles after power-up, Sampling while readings are collected, URefComplete when
            /// checkURef has a result.
            /// </summary>
            public enum URefMonitorState
            {
                Idle,
                Settling,
                Sampling,
                URefComplete
            }

            /// <summary>
            /// True for units whose HVPS can be switched between a low and a full range: dual
            /// stage units and the single-stage MThump5.
            /// </summary>
            public static bool hasRanges()
            {
                return SettingsSingleton.getInstance().UnitSettings.DualStage || UnitDecoder.isMThump5_SingleStage();
            }

            /// <summary>
            /// Highest voltage in kV of the low range: on the MThump5 the voltage of its low
            /// range, on dual stage units half the maximum thumping voltage (one stage).
            /// </summary>
            public static double LowRangeMaxVoltage
            {
                get
                {
                    Settings.UnitConfig c = SettingsSingleton.getInstance().UnitSettings;
                    if (UnitDecoder.isMThump5_SingleStage())
                    {
                        short lowVoltage = c.HVPSCurrentAndVoltageForRange(Settings.UnitConfig.HVPSRange.Low).Value;
                        if (lowVoltage > 0)
                        {
                            return lowVoltage;
                        }
                    }
                    return System.Math.Round(Unit.MaxThumpVoltage / 2, 1);
                }
            }

            /// <summary>
            /// True when the voltage can be reached in the low range of a unit with ranges.
            /// </summary>
            public static bool isConsideredLowRange(double voltageKV)
            {
                return hasRanges() && voltageKV <= LowRangeMaxVoltage;
            }

            /// <summary>
            /// True when the voltage needs the full range; always true on units without ranges.
            /// </summary>
            public static bool isConsideredFullRange(double voltageKV)
            {
                return !isConsideredLowRange(voltageKV);
            }

            /// <summary>
            /// True when the range bits of the reported flags select the range the voltage
            /// needs (Const.STATE_HVPS_LR or Const.STATE_HVPS_FR, not both).
            /// </summary>
            public static bool areFlagsCorrectForVoltage(double voltageKV, int flags)
            {
                int required = isConsideredLowRange(voltageKV) ? Const.STATE_HVPS_LR : Const.STATE_HVPS_FR;
                return (flags & Const.MASK_HVPS_RANGE) == required;
            }
        }
    }
}
