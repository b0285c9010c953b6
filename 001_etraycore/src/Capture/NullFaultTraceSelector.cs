using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    /// <summary>
    /// Fault trace selector that just returns the first fault trace
    /// in the list (for legacy systems)
    /// </summary>
    public class NullFaultTraceSelector : IFaultTraceSelector
    {
        public NullFaultTraceSelector() { }

        /// <summary>
        /// Always copies the first fault trace and ignores the TDR trace; an empty list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TraceData generateOptimalFaultTrace(List<TraceData> faultTraceList, TraceData tdrTrace)
        {
            return faultTraceList[0].clone();
        }
    }
}
