/*
 * Computes an average sample difference between a fault trace and a TDR trace, as an unsigned
 * value.
 */
using static etray_core.Util;

namespace etray_core
{
    public interface ITraceSampleDifferenceStrategy
    {
        uint calculateAvgSampleDifference(TraceData faultTrace, TraceData tdrTrace);
    }
}
