/*
 * Trace updaters read their inputs from shared parameters. The multishot variant stores new trace
 * data in the container's primary well trace only when a discriminator judges it different enough
 * from the current trace. It then sets the trace's vertical offset and asks the picture box
 * updater to redraw.
 */
namespace etray_core
{
    public abstract class TraceUpdater
    {
        protected TraceUpdaterParams _traceUpdaterParams;

        public abstract void updateTrace();

        public TraceUpdater(TraceUpdaterParams traceUpdaterParams)
        {
            _traceUpdaterParams = traceUpdaterParams;
        }
    }

    public class MultishotTraceUpdater : TraceUpdater
    {
        protected ITraceDataDiscriminator _tdDiscriminator;
        protected etray_core.Capture.ITraceOffsetCalculator _traceOffsetCalculator;

        public MultishotTraceUpdater(TraceUpdaterParams tup, ITraceDataDiscriminator tdDiscriminator) : base(tup)
        {
            _tdDiscriminator = tdDiscriminator;
            _traceOffsetCalculator = new etray_core.Capture.MultishotDisplayTraceOffsetCalculator();
        }

        public override void updateTrace()
        {
            // Compares the displayed trace with a fresh clone of the source data; if they differ
            // enough, a second clone is stored.
            if (_tdDiscriminator.areTracesDifferentEnough(_traceUpdaterParams.TraceContainer.PrimaryWellTrace,
                                                          _traceUpdaterParams.TraceDataSource.CloneTraceData()))
            {
                _traceUpdaterParams.TraceContainer.PrimaryWellTrace = _traceUpdaterParams.TraceDataSource.CloneTraceData();
                int traceShift = _traceUpdaterParams.TraceVerticalOffset;
                int traceOffset = _traceOffsetCalculator.calculateOffset(_traceUpdaterParams.TraceContainer.PrimaryWellTrace);
                // Adds the configured vertical shift to the computed offset; for example, an
                // offset of 100 and a shift of 20 give 120.
                _traceUpdaterParams.TraceContainer.PrimaryWellTrace.VerticalOffset = traceOffset + traceShift;
                _traceUpdaterParams.TppbUpdater.updateTracePlotterPictureBox();
            }
        }
    }
}
