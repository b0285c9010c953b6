/*
 * Abstract base for turning a TraceData list into key and sample-list pairs. Subclasses use the
 * converter and offset calculator given at construction.
 */
using System.Collections.Generic;
using static etray_core.Util;
using etray_core.Capture;

namespace etray_core
{
    public abstract class TraceDataListAdapter
    {
        protected ITraceDataConverter _tdConverter;
        protected ITraceOffsetCalculator _offsetCalculator;

        public abstract List<KeyValuePair<int, List<int>>> convertTraceDataList(List<TraceData> tdList);

        public TraceDataListAdapter(ITraceDataConverter tdConverter, ITraceOffsetCalculator offsetCalculator)
        {
            _tdConverter = tdConverter;
            _offsetCalculator = offsetCalculator;
        }
    }
}
