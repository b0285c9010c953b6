using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Counts the traces in each energy bin.
    /// </summary>
    public class EnergyTraceListCounter
    {
        /// <summary>
        /// Maps every bin index to the number of trace indexes it holds; a bin with a null list
        /// counts as empty. The keys are the same as in the input.
        /// </summary>
        public Dictionary<int, int> getEnergyTraceCountDictionary(Dictionary<int, List<int>> energyBinIndexToTraceIndexList)
        {
            Dictionary<int, int> energyBinIndexToTraceCount = new Dictionary<int, int>();
            foreach (KeyValuePair<int, List<int>> bin in energyBinIndexToTraceIndexList)
            {
                energyBinIndexToTraceCount[bin.Key] = (bin.Value == null) ? 0 : bin.Value.Count;
            }
            return energyBinIndexToTraceCount;
        }
    }
}
