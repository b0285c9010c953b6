/*
 * Builds one fault trace from a list of raw fault traces.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface IFaultTraceCreator
    {
        TraceData CreateFaultTrace(List<TraceData> rawFaultTraceList);
    }
}
