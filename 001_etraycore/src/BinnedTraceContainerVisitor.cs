using etray_core.Capture;

namespace etray_core
{
    /// <summary>
    /// Fills a trace container's fault trace from its raw fault traces with one energy-binning
    /// selector, given the primary well trace as reference.
    /// </summary>
    public class BinnedTraceContainerVisitor : TraceContainerVisitor
    {
        protected IFaultTraceSelector _faultTraceSelector;

        public BinnedTraceContainerVisitor(IFaultTraceSelector binnedFaultTraceSelector)
        {
            _faultTraceSelector = binnedFaultTraceSelector;
        }

        public void visit(TraceContainer tc)
        {
            Util.TraceData optimalTrace = _faultTraceSelector.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
            MultishotDisplayTraceOffsetCalculator offsetCalculator = new MultishotDisplayTraceOffsetCalculator();
            // The offset is set before cloning, so both stored copies carry it.
            optimalTrace.VerticalOffset = offsetCalculator.calculateOffset(optimalTrace);
            // Separate clones keep FaultTrace and OptimalFaultTrace from sharing one buffer.
            tc.FaultTrace = optimalTrace.clone();
            tc.OptimalFaultTrace = optimalTrace.clone();
        }
    }
}
