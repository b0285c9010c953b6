using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Manual mode selection that always shows the raw trace at the fixed default index, whatever
    /// the range or the trace content.
    /// </summary>
    public class MultishotManualFixedIndexFaultTraceSelector : IFaultTraceSelector
    {
        protected IFaultTraceIndexSelectorStrategy _faultTraceIndexStrategy;

        public MultishotManualFixedIndexFaultTraceSelector()
        {
            _faultTraceIndexStrategy = new DefaultFaultTraceIndexSelectorStrategy();
        }

        /// <summary>
        /// Returns a copy of the raw trace at the default index. A series shorter than that index
        /// gives its last trace instead. The list must not be empty.
        /// </summary>
        public TraceData generateOptimalFaultTrace(List<TraceData> rawFaultTraceList, TraceData tdrTrace)
        {
            int index = _faultTraceIndexStrategy.selectDefaultFaultTraceIndex();
            if (index >= rawFaultTraceList.Count)
            {
                index = rawFaultTraceList.Count - 1;
            }
            if (index < 0)
            {
                index = 0;
            }
            return rawFaultTraceList[index].clone();
        }
    }
}
