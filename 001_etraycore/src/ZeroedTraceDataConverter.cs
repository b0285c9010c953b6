using System;
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Converts the samples a trace holds into signed values around zero by subtracting the
    /// trace's zero line, e.g. a sample of 135 with an offset of 130 becomes 5. The list has one
    /// entry per held sample, in order.
    /// </summary>
    public class ZeroedTraceDataConverter : ITraceDataConverter
    {
        public List<int> convertTrace(TraceData td, int verticalOffset)
        {
            int step = Math.Max(1, (int)td.StepWidth);
            List<int> zeroedTrace = new List<int>(Math.Max(td.Count, 0));
            for (int k = 0; k < td.Count; k++)
            {
                int position = td.StartFilled + k * step;
                if (position < 0 || position >= td.TraceBuffer.Length)
                {
                    break;
                }
                zeroedTrace.Add(td.TraceBuffer[position] - verticalOffset);
            }
            return zeroedTrace;
        }
    }
}
