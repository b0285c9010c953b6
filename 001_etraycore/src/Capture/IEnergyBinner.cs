/*
 * Groups the energies in a map keyed by fault trace index into bins of the given size, and returns
 * each bin index with its list of trace indexes.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public interface IEnergyBinner
    {
        Dictionary<int, List<int>> binFaultTraceEnergies(int binSize, Dictionary<int, uint> dictFaultTraceIndexToEnergy);
    }
}
