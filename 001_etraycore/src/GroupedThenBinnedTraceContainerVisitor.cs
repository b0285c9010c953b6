/*
 * Fills a trace container's fault traces from its raw fault traces and primary well trace, using
 * two selectors given at construction. visit() runs the primary selector first and stores its
 * result as both FaultTrace and OptimalFaultTrace. It then stores the secondary selector's result
 * as SecondaryFaultTrace.
 */
using etray_core.Capture;

namespace etray_core
{
    public class GroupedThenBinnedTraceContainerVisitor : TraceContainerVisitor
    {
        protected IFaultTraceSelector _primary;
        protected IFaultTraceSelector _secondary;
        public GroupedThenBinnedTraceContainerVisitor(IFaultTraceSelector primary, IFaultTraceSelector secondary)
        {
            _primary = primary;
            _secondary = secondary;
        }
        public void visit(TraceContainer tc)
        {
            // Set fault trace:
            Util.TraceData optimalFaultTrace = this._primary.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
            MultishotDisplayTraceOffsetCalculator mdtoc = new MultishotDisplayTraceOffsetCalculator();
            // The offset is set before clone() is called, so it is already in place on the trace
            // the clones are made from; each property gets its own clone() result.
            optimalFaultTrace.VerticalOffset = mdtoc.calculateOffset(optimalFaultTrace);
            tc.FaultTrace = optimalFaultTrace.clone();
            tc.OptimalFaultTrace  = optimalFaultTrace.clone();

            //second algo
            Util.TraceData secondaryFaultTrace = this._secondary.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
            secondaryFaultTrace.VerticalOffset = mdtoc.calculateOffset(secondaryFaultTrace);
            tc.SecondaryFaultTrace = secondaryFaultTrace.clone();
        }
    }
}
