namespace etray_core
{
    /// <summary>
    /// Feeds a filter segment builder the capture's pulse width and step width in the order the
    /// builder needs; the caller then takes the segment from the builder's GetResult.
    /// </summary>
    public class FilterSegmentBuildDirector
    {
        protected Capture.IFilterSegmentBuilder _builder;

        public FilterSegmentBuildDirector(Capture.IFilterSegmentBuilder builder)
        {
            _builder = builder;
        }

        public void Construct(int pulsewidthNanoseconds, byte step)
        {
            _builder.PulsewidthNanoseconds = pulsewidthNanoseconds;
            _builder.StepWidth = step;
        }
    }
}
