/*
 * Maps a capture board type to the pulse width strategy for that board, building a new strategy
 * instance on every call.
 */
using etray_core.Capture;
using static etray_core.Const;

namespace etray_core
{
    public class PulsewidthStrategyFactory
    {
        public static IPulsewidthStrategy createPulsewidthStrategy(CaptureBoardType pulseBoardType)
        {
            switch (pulseBoardType)
            {
                case CaptureBoardType.MULTISHOT:
                    return new MultishotPulsewidthStrategy();
                case CaptureBoardType.MP1:
                    return new DallenoPulsewidthStrategy();
                // The four PB_R3 and PB_R4 variants fall through to one shared strategy class.
                case CaptureBoardType.PB_R3:
                case CaptureBoardType.PB_R3_Ext:
                case CaptureBoardType.PB_R4_4P:
                case CaptureBoardType.PB_R4_8P:
                    return new TORTEDORPulsewidthStrategy();
                // Any unlisted board type yields null rather than an exception, so callers must
                // check the result before using it.
                default:
                    return null;
            }
        }
    }
}
