/*
 * Sets the container's well trace to the result of CloneTraceData from the data source. It then
 * applies the configured vertical offset to that trace. Only after that does it ask the picture
 * box updater to redraw, so the drawing uses the offset.
 */
using etray_core.Capture;

namespace etray_core
{
    public class SingleShotTraceUpdater : TraceUpdater
    {
        public SingleShotTraceUpdater(TraceUpdaterParams tup) : base(tup) {}

        public override void updateTrace()
        {
            _traceUpdaterParams.TraceContainer.PrimaryWellTrace = _traceUpdaterParams.TraceDataSource.CloneTraceData();
            _traceUpdaterParams.TraceContainer.PrimaryWellTrace.VerticalOffset = _traceUpdaterParams.TraceVerticalOffset;
            _traceUpdaterParams.TppbUpdater.updateTracePlotterPictureBox();
        }
    }
}
