/*
 * Contract for a source that returns one TraceData instance through CloneTraceData.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface ITraceDataSource
    {
        TraceData CloneTraceData();
    }
}
