using etray_core.Capture;

namespace etray_core
{
    /// <summary>
    /// What a TraceUpdater works on: the source of new traces, the container whose primary well
    /// trace is replaced, the vertical shift applied to it, and the updater that redraws the plot.
    /// </summary>
    public class TraceUpdaterParams
    {
        private readonly ITraceDataSource _traceDataSource;
        private readonly TraceContainer _traceContainer;
        private readonly int _traceVerticalOffset;
        private readonly TracePlotterPictureBoxUpdater _tppbUpdater;

        public TraceUpdaterParams(ITraceDataSource traceDataSource,
                                  TraceContainer traceContainer,
                                  int traceVerticalOffset,
                                  TracePlotterPictureBoxUpdater tppbUpdater)
        {
            _traceDataSource = traceDataSource;
            _traceContainer = traceContainer;
            _traceVerticalOffset = traceVerticalOffset;
            _tppbUpdater = tppbUpdater;
        }

        public ITraceDataSource TraceDataSource
        {
            get { return _traceDataSource; }
        }

        public TraceContainer TraceContainer
        {
            get { return _traceContainer; }
        }

        /// <summary>
        /// The user's vertical shift of the trace, in sample counts.
        /// </summary>
        public int TraceVerticalOffset
        {
            get { return _traceVerticalOffset; }
        }

        public TracePlotterPictureBoxUpdater TppbUpdater
        {
            get { return _tppbUpdater; }
        }
    }
}
