using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// The "most common" automatic selection: the raw traces whose own energy falls in the most
    /// populated energy bin are averaged into one composite fault trace. The TDR trace is not
    /// needed for this.
    /// </summary>
    public class MultishotAutoFaultTraceSelector : IFaultTraceSelector
    {
        protected IFaultTraceCreator _faultTraceCreator;

        public MultishotAutoFaultTraceSelector()
        {
            _faultTraceCreator = new FaultTraceCreator();
        }

        /// <summary>
        /// Returns a new trace; the raw traces are left unchanged. The list must not be empty.
        /// </summary>
        public TraceData generateOptimalFaultTrace(List<TraceData> rawFaultTraceList, TraceData tdrTrace)
        {
            return _faultTraceCreator.CreateFaultTrace(rawFaultTraceList);
        }
    }
}
