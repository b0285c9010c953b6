/*
 * Selects the multishot fault trace by taking the entry at the index given by the injected index
 * strategy.
 */
using System.Collections.Generic;

using static etray_core.Util;

namespace etray_core
{
    public class MultishotManualRangeDependentFaultTraceSelector : etray_core.Capture.IFaultTraceSelector
    {
        protected IFaultTraceIndexSelectorStrategy _faultTraceIndexStrategy;

        public MultishotManualRangeDependentFaultTraceSelector(IFaultTraceIndexSelectorStrategy faultTraceIndexSelectorStrategy)
         {
             _faultTraceIndexStrategy = faultTraceIndexSelectorStrategy;
         }

        #region IMultishotFaultTraceSelector Members

        public TraceData generateOptimalFaultTrace(List<TraceData> rawFaultTraceList, TraceData TDRTrace)
        {
            // The TDR trace is not consulted, and the raw list entry itself is returned. An index
            // outside the list makes the List indexer throw ArgumentOutOfRangeException.
            int index = _faultTraceIndexStrategy.selectDefaultFaultTraceIndex();
            
            TraceData FaultTrace = rawFaultTraceList[index];

            return FaultTrace;
        }

        #endregion
    }
}
