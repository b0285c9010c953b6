/*
 * Converts a trace to a list of ints, using a vertical offset.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core
{
    public interface ITraceDataConverter
    {
        List<int> convertTrace(TraceData td, int verticalOffset);
    }
}
