/*
 * Contract for a source that returns its TraceData entries as a List via CloneTraceDataList.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface ITraceDataCollectionSource
    {
        List<TraceData> CloneTraceDataList();
    }
}
