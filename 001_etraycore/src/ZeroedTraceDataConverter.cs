using System;
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Converts the first Count samples of a trace into signed values around zero by subtracting
    /// the trace's zero line, e.g. a sample of 135 with an offset of 130 becomes 5.
    /// </summary>
    public class ZeroedTraceDataConverter : ITraceDataConverter
    {
        public List<int> convertTrace(TraceData td, int verticalOffset)
        {
            List<int> zeroedTrace = new List<int>(Math.Max(td.Count, 0));
            for (int i = 0; i < td.Count; i++)
            {
                zeroedTrace.Add(td.TraceBuffer[i] - verticalOffset);
            }
            return zeroedTrace;
        }
    }
}
