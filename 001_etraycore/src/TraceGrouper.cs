/*
 * Splits a list of indexed traces into numbered groups of similar traces. Grouping is greedy: the
 * first trace not yet grouped seeds a group, and the TraceCollector picks the remaining traces
 * within the threshold of that seed. Those traces leave the pool before the next seed is taken.
 * Groups are numbered from 1 in seed order, and an empty input gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    public class TraceGrouper
    {
        protected TraceCollector _traceCollector;
        public TraceGrouper(TraceCollector tc)
        {
            _traceCollector = tc;
        }
        public List<KeyValuePair<int, List<KeyValuePair<int, Util.TraceData>>>> groupTraces(
            List<KeyValuePair<int,Util.TraceData>> traceIndexToDataPairList,
            uint differenceThreshold)
        {
            // Works on clone() results in a new list, so the caller's list is not shrunk by the
            // removals below.
            List<KeyValuePair<int, Util.TraceData>> traceIndexToDataPairListCopy = new List<KeyValuePair<int,Util.TraceData>>();
            foreach (KeyValuePair<int, Util.TraceData> kvp in traceIndexToDataPairList)
            {
                int   traceIndex = kvp.Key;
                Util.TraceData td = kvp.Value.clone();
                traceIndexToDataPairListCopy.Add(new KeyValuePair<int, Util.TraceData>(traceIndex, td));
            }
            traceIndexToDataPairList = traceIndexToDataPairListCopy;
            List<KeyValuePair<int, List<KeyValuePair<int, Util.TraceData>>>> groupOfTraceGroupings = new List<KeyValuePair<int, List<KeyValuePair<int, Util.TraceData>>>>();
            int groupingIndex = 1;
            while (traceIndexToDataPairList.Count > 0)
            {
                KeyValuePair<int, Util.TraceData> firstTrace = traceIndexToDataPairList.First();
                traceIndexToDataPairList.RemoveAt(0);
                List<KeyValuePair<int, Util.TraceData>> grouping = new List<KeyValuePair<int, Util.TraceData>>();
                grouping.Add(firstTrace);
                List<KeyValuePair<int, Util.TraceData>> traces = _traceCollector.getTracesWithinThreshold(traceIndexToDataPairList, firstTrace.Value, differenceThreshold);
                grouping.AddRange(traces);
                // Except removes the matched pairs by default equality and, as a LINQ set
                // operation, also drops repeated pairs from what remains.
                traceIndexToDataPairList = traceIndexToDataPairList.Except(traces).ToList();
                groupOfTraceGroupings.Add(new KeyValuePair<int, List<KeyValuePair<int, Util.TraceData>>>(groupingIndex, grouping));
                groupingIndex++;
            }
            return groupOfTraceGroupings;
        }
    }
}
