/*
 * Strategy contract deriving an integer offset from a TDR TraceData instance.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface ITraceOffsetCalculator
    {
        int calculateOffset(TraceData tdrTraceData);
    }
}
