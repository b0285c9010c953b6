/*
 * Turns a list of captured traces into one index-keyed int list per trace, asking the offset
 * calculator for each trace's offset and handing it to the converter.
 */
using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /**
     * A data adpater used for bipolar trace data collecting, where TraceData buffer contains data for 1 trace, only.
     */
    public class BipolarTraceDataListAdapter: TraceDataListAdapter
    {
        public BipolarTraceDataListAdapter(ITraceDataConverter tdConverter, ITraceOffsetCalculator offsetCalculator): base(tdConverter, offsetCalculator)
        {

        }
        public override List<KeyValuePair<int, List<int>>> convertTraceDataList(List<TraceData> tdList)
        {
            List<KeyValuePair<int, List<int>>> tlList = new List<KeyValuePair<int, List<int>>>();
            KeyValuePair<int, List<int>> td2tl;
            for (int i = 0; i < tdList.Count; i++)
            {
                // Each trace gets its own offset, computed before its conversion.
                int offset = _offsetCalculator.calculateOffset(tdList[i]);
                List<int> elementList = _tdConverter.convertTrace(tdList[i], offset);
                // The key is the trace's position in the input, so keys run from zero in input
                // order; an empty input yields an empty list.
                td2tl = new KeyValuePair<int, List<int>>(i, elementList);
                tlList.Add(td2tl);
            }
            return tlList;
        }
    }
}
