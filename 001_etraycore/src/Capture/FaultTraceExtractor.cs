/*
 * Keeps the raw traces whose zero-based positions appear in the wanted index list and returns them
 * in a new list, in raw-list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static etray_core.Util;

namespace etray_core.Capture
{
    public class FaultTraceExtractor : IFaultTraceExtractor
    {
        public List<TraceData> extractFaultTracesByIndex(List<TraceData> rawFaultTraceList, List<int> desiredFaultTraceIndexes)
        {
            List<TraceData> extractedFaulTraceList = new List<TraceData>();
            for(int index = 0; index < rawFaultTraceList.Count; ++index)
            {
                // Wanted indexes outside the raw list are ignored, and a repeated index still adds
                // its trace only once.
                if(desiredFaultTraceIndexes.Contains(index))
                {
                    extractedFaulTraceList.Add(rawFaultTraceList[index]);
                }
            }
            return extractedFaulTraceList;
        }
    }
}
