using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Turns the trace count of each energy bin into one value per bin, in bin order.
    /// </summary>
    public interface IEnergyBinValueListGenerator
    {
        List<uint> generateEnergyBinValueList(Dictionary<int, int> energyBinIndexToTraceCount);
    }
}
