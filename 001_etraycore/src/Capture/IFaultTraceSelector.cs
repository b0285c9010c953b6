/*
 * Produces an optimal fault trace from a list of fault traces, with a TDR trace as a further
 * input.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface IFaultTraceSelector
    {
        TraceData generateOptimalFaultTrace(List<TraceData> faultTraceList, TraceData tdrTrace);
    }
}
