/*
 * Pipeline segment whose trace-data step does nothing, for places that need a segment with no
 * effect.
 */
using etray_core.Capture;

namespace etray_core
{
    public class NullPipelineSegment : AbstractPipelineSegment
    {
        protected override void OperateOnTraceData() { ; }
    }
}
