/*
 * Builds a filter segment by asking the factory for a low-pass filter made from the two
 * properties, then wrapping it in a FilterAdapterSegment.
 */
namespace etray_core.Capture
{
    public class LPFSegmentBuilder : IFilterSegmentBuilder
    {
        public int PulsewidthNanoseconds { get; set; }
        public byte StepWidth { get; set; }

        /// <summary>
        /// Set both properties before calling. Each call builds a new filter and a new segment.
        /// </summary>
        public FilterAdapterSegment GetResult()
        {
            AbstractFilter filter = AbstractFilterFactory.CreateLowPassFilter(PulsewidthNanoseconds, StepWidth);
            return new FilterAdapterSegment(filter);
        }
    }
}
