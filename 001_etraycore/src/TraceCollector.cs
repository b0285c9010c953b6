/*
 * Filters indexed traces against a reference. Each trace's average sample difference from
 * refTrace, measured by the swappable difference strategy, must be strictly below highThreshold to
 * stay. Kept pairs retain their original index and order in a new list. The method does not alter
 * the input list, and an empty input gives an empty result.
 */
using System.Collections.Generic;
using static etray_core.Util;

using etray_core;

namespace etray_core
{
    /// <summary>
    /// This class decides which traces remain in a trace list based on thresholding them against
    /// a given known trace.
    /// </summary>
    public class TraceCollector : ITraceThresholdCollector
    {
        protected ITraceSampleDifferenceStrategy _traceDifferenceStrategy;

        public TraceCollector(ITraceSampleDifferenceStrategy traceDifferenceStrategy)
        {
            _traceDifferenceStrategy = traceDifferenceStrategy;
        }

        /// <summary>
        /// Can be replaced between calls to change how differences are measured.
        /// </summary>
        public ITraceSampleDifferenceStrategy TraceDifferenceStrategy
        {
            get { return _traceDifferenceStrategy;}
            set { _traceDifferenceStrategy = value;}
        }

        public List<KeyValuePair<int, TraceData>> getTracesWithinThreshold(List<KeyValuePair<int, TraceData>> traceIndexToTracePairList, TraceData refTrace, uint highThreshold)
        {
            List<KeyValuePair<int, TraceData>> traces = new List<KeyValuePair<int, TraceData>>();

            for ( int ix = 0; ix < traceIndexToTracePairList.Count; ix++)
            {
                KeyValuePair<int, TraceData> traceIndexToTracePair = traceIndexToTracePairList[ix];

                TraceData trace = traceIndexToTracePair.Value;
                uint sum = (uint)_traceDifferenceStrategy.calculateAvgSampleDifference(trace, refTrace);

                // Strict comparison: a trace whose difference equals highThreshold is dropped.
                if (sum < highThreshold)
                {
                    int traceIndex = traceIndexToTracePairList[ix].Key;
                    traces.Add(new KeyValuePair<int, TraceData>(traceIndex, trace));
                }
            }
            return traces;
        }
    }
}
