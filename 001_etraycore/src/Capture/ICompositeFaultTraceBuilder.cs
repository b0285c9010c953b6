/*
 * Combines a list of selected fault traces into one composite TraceData.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface ICompositeFaultTraceBuilder
    {
        TraceData buildCompositeFaultTrace(List<TraceData> selectedFaultTraces);
    }
}
