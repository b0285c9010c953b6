namespace etray_core.Capture
{
    /// <summary>
    /// Everything FaultTraceIteratorStrategyFactory needs to pick a fault trace iterator: the TDR
    /// mode and iterator mode of a new capture, the trace container to browse, the range the
    /// traces were taken with, and whether the container was reopened from memory.
    /// </summary>
    public class FaultTraceIteratorStrategyArgs
    {
        private readonly Settings.TDRMode _tdrMode;
        private readonly TraceContainer _traceContainer;
        private readonly AbstractRange _range;
        private readonly FaultTraceIteratorStrategyFactory.AutoIteratorMode _iteratorMode;
        private readonly bool _isReopenedTrace;

        public FaultTraceIteratorStrategyArgs(Settings.TDRMode tdrMode,
                                              TraceContainer traceContainer,
                                              AbstractRange range,
                                              FaultTraceIteratorStrategyFactory.AutoIteratorMode iteratorMode,
                                              bool isReopenedTrace)
        {
            _tdrMode = tdrMode;
            _traceContainer = traceContainer;
            _range = range;
            _iteratorMode = iteratorMode;
            _isReopenedTrace = isReopenedTrace;
        }

        public Settings.TDRMode TDRMode
        {
            get { return _tdrMode; }
        }

        public TraceContainer TraceContainer
        {
            get { return _traceContainer; }
        }

        /// <summary>
        /// Only used for a new manual capture, where the default trace depends on the range.
        /// </summary>
        public AbstractRange Range
        {
            get { return _range; }
        }

        public FaultTraceIteratorStrategyFactory.AutoIteratorMode IteratorMode
        {
            get { return _iteratorMode; }
        }

        /// <summary>
        /// A reopened trace takes its modes from the saved container rather than from these args.
        /// </summary>
        public bool IsReopenedTrace
        {
            get { return _isReopenedTrace; }
        }
    }
}
