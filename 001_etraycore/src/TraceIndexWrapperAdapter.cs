/*
 * Pairs each trace with its zero-based position in the input list, keeping order. An empty list
 * gives an empty result, and duplicate traces keep separate indices.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class TraceIndexWrapperAdapter
    {
        public List<KeyValuePair<int, Util.TraceData>> wrap(List<Util.TraceData> traceList)
        {
            List<KeyValuePair<int, Util.TraceData>> results = new List<KeyValuePair<int, Util.TraceData>>();
            for (int index = 0; index < traceList.Count; index++)
            {
                results.Add(new KeyValuePair<int, Util.TraceData>(index, traceList[index]));
            }
            return results;
        }
    }
}
