/*
 * Picks one energy bin index from a map of bin index to the trace indexes in that bin.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public interface IEnergyBinFinder
    {
        int getSelectedEnergyBinIndex(Dictionary<int, List<int>> dictEnergyBinIndextoTraceIndexList);
    }
}
