/*
 * Chooses raw fault traces by comparing them with the TDR reference trace and merges the chosen
 * ones into one composite. Traces are tagged with their list index, and those within a unipolar
 * threshold of 64 are kept. Any of those also within a bipolar threshold of 10 are removed. If
 * none are left, a clone of the TDR trace is returned. Otherwise the rest are grouped with a
 * threshold of 10 and the groups sorted. The traces of the first group form the composite, which
 * is returned as a clone.
 */
namespace etray_core {

    using System.Collections.Generic;
    using System.Linq;

    using etray_core.Capture;
    using static etray_core.Util;

    public class MultishotGroupedTraceSelector: IFaultTraceSelector {

        public TraceData generateOptimalFaultTrace(List<TraceData> rawFaultTraceList, TraceData tdrTrace) {

            TraceIndexWrapperAdapter wrapperAdapter = new TraceIndexWrapperAdapter();
            List<KeyValuePair<int, TraceData>> traceIndexWrapperList = wrapperAdapter.wrap(rawFaultTraceList);

            ITraceSampleDifferenceStrategy tdiffStrat = TraceSampleDifferenceStrategyFactory.createTraceDifferenceStrategy(TraceDifferenceStrategy.Unipolar);

            TraceCollector tidc = new TraceCollector(tdiffStrat);
            List<KeyValuePair<int, TraceData>> uniPolarTracesWithinThreshold =
                tidc.getTracesWithinThreshold(traceIndexWrapperList, tdrTrace, 64);

            tdiffStrat = TraceSampleDifferenceStrategyFactory.createTraceDifferenceStrategy(TraceDifferenceStrategy.Bipolar);
            // The same collector is reused with its strategy swapped. The second pass runs only on
            // the first pass's output, so the order of the two passes matters.
            tidc.TraceDifferenceStrategy = tdiffStrat;

            List<KeyValuePair<int, TraceData>> differenceEnergies = tidc.getTracesWithinThreshold(uniPolarTracesWithinThreshold, tdrTrace, 10);

            // Except compares pairs by both index and TraceData equality and also drops duplicate
            // pairs from the result.
            List<KeyValuePair<int, TraceData>> remainingCandidateTraces = uniPolarTracesWithinThreshold.Except(differenceEnergies).ToList();

            if (remainingCandidateTraces.Count == 0) {
                return tdrTrace.clone();
            }

            TraceGrouper tgrp = new TraceGrouper(tidc);
            List<KeyValuePair<int, List<KeyValuePair<int, TraceData>>>> groupedTraces = tgrp.groupTraces(remainingCandidateTraces, 10);

            TraceGroupSorter sorter = new TraceGroupSorter();
            List<KeyValuePair<int, List<KeyValuePair<int, TraceData>>>> sortedGrouped = sorter.sort(groupedTraces);

            List<TraceData> selectedForComposite =
                sortedGrouped.First().Value.Select(kvp => kvp.Value).ToList();

            ICompositeFaultTraceBuilder cftb = new CompositeFaultTraceBuilder();
            TraceData faultTrace = cftb.buildCompositeFaultTrace(selectedForComposite);

            return faultTrace.clone();
        }
    }

}
