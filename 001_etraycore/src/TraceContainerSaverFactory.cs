/*
 * Chooses how traces are saved for a capture board type. MULTISHOT gets a gzipped CSV saver, the
 * listed PB and MP1 boards get a null-object saver, and any other board type gets a null
 * reference.
 */
using static etray_core.Const;
using etray_core.Capture;

namespace etray_core
{
    public class TraceContainerSaverFactory
    {
        public static ITraceContainerSaver createTraceContainerSaver(CaptureBoardType pulseboard)
        {
            switch (pulseboard)
            {
                case CaptureBoardType.MULTISHOT:
                    return new GZippedCSVSaver();
                case CaptureBoardType.PB_R3:
                case CaptureBoardType.PB_R3_Ext:
                case CaptureBoardType.PB_R4_4P:
                case CaptureBoardType.PB_R4_8P:
                case CaptureBoardType.MP1:
                    return new NullTraceContainerSaver();
                default:
                    return null;
            }
        }
    }
}
