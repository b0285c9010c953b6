using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Pipeline segment that runs one filter over every trace passing through it.
    /// </summary>
    public class FilterAdapterSegment : AbstractPipelineSegment
    {
        protected AbstractFilter _filter;

        public FilterAdapterSegment(AbstractFilter filter)
        {
            _filter = filter;
        }

        protected override void OperateOnTraceData()
        {
            foreach (TraceData traceData in _traceDataList)
            {
                _filter.apply(traceData);
            }
        }
    }
}
