using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Picks the energy bin to use from the bins' trace counts, given as bin index and count
    /// pairs in bin order.
    /// </summary>
    public interface IEnergyBinIndexFinder
    {
        int findOptimalEnergyBinIndex(List<KeyValuePair<int, int>> energyBinIndextoTraceCountPairList);
    }
}
