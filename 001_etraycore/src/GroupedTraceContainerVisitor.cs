/*
 * Fills a container's fault traces from its raw traces. The selector derives one optimal trace
 * from the raw list and well trace, and a vertical offset is computed for it. Separate clones then
 * go to FaultTrace and OptimalFaultTrace.
 */
using etray_core.Capture;

namespace etray_core
{
    public class GroupedTraceContainerVisitor : TraceContainerVisitor
    {
		protected IFaultTraceSelector _faultTraceSelector;
		
		public GroupedTraceContainerVisitor(IFaultTraceSelector groupedFaultTraceSelector)
		{
			_faultTraceSelector = groupedFaultTraceSelector;
		}
		
		public void visit(TraceContainer tc)
		{
			Util.TraceData optimalTrace=_faultTraceSelector.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
			MultishotDisplayTraceOffsetCalculator mtdo = new MultishotDisplayTraceOffsetCalculator();
			optimalTrace.VerticalOffset = mtdo.calculateOffset(optimalTrace);
			tc.FaultTrace = optimalTrace.clone();
			tc.OptimalFaultTrace = optimalTrace.clone();
        }
    }
}
