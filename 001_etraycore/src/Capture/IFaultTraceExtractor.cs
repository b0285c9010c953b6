/*
 * Returns the raw fault traces at the requested indexes. The index list has the same List<int>
 * shape as one bin's entry from IEnergyBinner.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface IFaultTraceExtractor
    {
        List<TraceData> extractFaultTracesByIndex(List<TraceData> rawFaultTraceList, List<int> desiredTraceIndexes);
        
    }
}
