/*
 * Maps a capture board type to a new range rounding strategy. The five legacy board types share
 * LegacyRangeRoundingStrategy, and MULTISHOT gets MultishotRangeRoundingStrategy. Any other value
 * returns null, so callers must check the result before using it.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public class RangeRoundingFactory
    {
        public static IRangeRoundingStrategy createRangeRoundingStrategy(Const.CaptureBoardType pulseboard)
        {
            switch (pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return new LegacyRangeRoundingStrategy();

                case Const.CaptureBoardType.MULTISHOT:
                    return new MultishotRangeRoundingStrategy();

                default: 
                return null;
            }
        }
    }
}
