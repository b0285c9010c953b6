/*
 * Filters index-and-trace pairs against a reference trace and an upper threshold. Each kept trace
 * stays paired with its int key.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core
{
    public interface ITraceThresholdCollector
    {
        List<KeyValuePair<int, TraceData>> getTracesWithinThreshold(List<KeyValuePair<int, TraceData>> traceIndexToTracePairList, TraceData refTrace, uint highThreshold);
    }
}
