/*
 * Builds a filter segment by asking AbstractFilterFactory for a high-pass filter made from
 * PulsewidthNanoseconds and StepWidth, then wrapping it in a FilterAdapterSegment; set both
 * properties before calling GetResult.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public class HPFSegmentBuilder : IFilterSegmentBuilder
    {
        public int PulsewidthNanoseconds { get; set; }

        public byte StepWidth { get; set; }

        public FilterAdapterSegment GetResult()
        {
            AbstractFilter filter = AbstractFilterFactory.CreateHighPassFilter(PulsewidthNanoseconds, StepWidth);
            FilterAdapterSegment adaptedFilter = new FilterAdapterSegment(filter);
            return adaptedFilter;
        }
    }
}
