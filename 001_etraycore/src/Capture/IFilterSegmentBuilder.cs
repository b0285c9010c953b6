/*
 * Holds a pulse width in nanoseconds and a step width, and GetResult builds a FilterAdapterSegment
 * from them.
 */
namespace etray_core.Capture
{
    public interface IFilterSegmentBuilder
    {
        int PulsewidthNanoseconds { get; set; }

        byte StepWidth { get; set; }

        FilterAdapterSegment GetResult();
    }
}
