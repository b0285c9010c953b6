/*
 * Chooses the full-capture visitor for a capture board type. PB_R3, PB_R3_Ext, PB_R4_4P, PB_R4_8P
 * and MP1 get the legacy visitor, MULTISHOT gets the null visitor, and both receive the same
 * parameters.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public class FullCaptureOptionVisitorFactory
    {
        public static FullCaptureOptionVisitor createFullCaptureOptionVisitor(FullCaptureOptionVisitorParams fcovParams, Const.CaptureBoardType pulseBoard)
        {
            switch (pulseBoard)
            {
                case Const.CaptureBoardType.PB_R3:
				case Const.CaptureBoardType.PB_R3_Ext:
				case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
					{
					    return new LegacyFullCaptureOptionVisitor(fcovParams);
					}
				case Const.CaptureBoardType.MULTISHOT:
					{
					    return new NullFullCaptureOptionVisitor(fcovParams);
					}
            }
            // Any other board type falls through to null, so callers must check the result before
            // using it.
            return null;
        }
    }
}
