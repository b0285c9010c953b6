/*
 * Fills a trace container's displayed fault traces by running two selectors over the same raw
 * fault trace list and primary well trace. The binned selector's result gets a vertical offset
 * from a multishot offset calculator and is cloned into both FaultTrace and OptimalFaultTrace. The
 * grouped selector's result gets its offset from the same calculator and is cloned into
 * SecondaryFaultTrace.
 */
namespace etray_core
{
    public class BinnedThenGroupedTraceContainerVisitor : TraceContainerVisitor
    {

        protected etray_core.Capture.IFaultTraceSelector _binnedSelector;
        protected etray_core.Capture.IFaultTraceSelector _groupedSelector;

        public BinnedThenGroupedTraceContainerVisitor(etray_core.Capture.IFaultTraceSelector binnedSelector, etray_core.Capture.IFaultTraceSelector groupedSelector)
        {
            _binnedSelector = binnedSelector;
            _groupedSelector = groupedSelector;
        }

        public void visit(TraceContainer tc)
        {
            // Binned comes first and or TraceContainer
            Util.TraceData opt = _binnedSelector.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
            etray_core.Capture.MultishotDisplayTraceOffsetCalculator calculator = new etray_core.Capture.MultishotDisplayTraceOffsetCalculator();
            opt.VerticalOffset = calculator.calculateOffset(opt);
            tc.FaultTrace = opt.clone();
            tc.OptimalFaultTrace = opt.clone();

            // Next we need to calculate the grouped trace
            Util.TraceData sec = _groupedSelector.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
            sec.VerticalOffset = calculator.calculateOffset(sec);
            tc.SecondaryFaultTrace = sec.clone();
        }


    }



}
