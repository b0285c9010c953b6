/*
 * Chooses the range implementation for a capture board. The legacy boards (R3, R3 extended, the
 * two R4 variants and MP1) choose between extended and standard range by the legacy flag and
 * ignore ICE mode. The multishot board chooses between the ICE range and the normal range and
 * ignores the legacy flag.
 */
using static etray_core.Const;
using etray_core.Capture;

namespace etray_core
{
    public class RangeFactory
    {
        public static AbstractRange createRange(CaptureBoardType pulseBoardType, bool legacyExtendedRangeEnabled, bool isIceMode)
        {
            switch (pulseBoardType)
            {
                case CaptureBoardType.PB_R3:
                case CaptureBoardType.PB_R3_Ext:
                case CaptureBoardType.PB_R4_4P:
                case CaptureBoardType.PB_R4_8P:
                case CaptureBoardType.MP1:
                    if (legacyExtendedRangeEnabled)
                    {
                        return new LegacyExtendedRange();
                    }
                    else
                    {
                        return new LegacyStandardRange();
                    }

                case CaptureBoardType.MULTISHOT:
                    if (isIceMode)
                    {
                        return new IceMultishotRange();
                    }
                    else
                    {
                        return new MultishotRange();
                    }
            }
            // Any other board type gets null, which Memory.CurrentRange would store and then
            // return.
            return null;
        }

    }
}
