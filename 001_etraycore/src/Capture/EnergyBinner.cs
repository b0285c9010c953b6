using System.Collections.Generic;

namespace etray_core.Capture
{
    /// <summary>
    /// Sorts trace indexes into bins of equal energy width.
    /// </summary>
    public class EnergyBinner : IEnergyBinner
    {
        /// <summary>
        /// Bin n holds the traces with energy in [n*binSize, (n+1)*binSize). Every bin from 0 up to
        /// the bin of the highest energy is present, empty ones included, so the keys run from 0
        /// to Count-1 as the bin finders expect. Within a bin the trace indexes keep the input
        /// order. An empty input gives the single empty bin 0. binSize must be above zero.
        /// </summary>
        public Dictionary<int, List<int>> binFaultTraceEnergies(int binSize, Dictionary<int, uint> dictFaultTraceIndexToEnergy)
        {
            uint maxEnergy = 0;
            foreach (uint energy in dictFaultTraceIndexToEnergy.Values)
            {
                if (energy > maxEnergy)
                {
                    maxEnergy = energy;
                }
            }

            int numberOfBins = (int)(maxEnergy / (uint)binSize) + 1;
            Dictionary<int, List<int>> bins = new Dictionary<int, List<int>>(numberOfBins);
            for (int binIndex = 0; binIndex < numberOfBins; binIndex++)
            {
                bins[binIndex] = new List<int>();
            }

            foreach (KeyValuePair<int, uint> traceIndexToEnergy in dictFaultTraceIndexToEnergy)
            {
                int binIndex = (int)(traceIndexToEnergy.Value / (uint)binSize);
                bins[binIndex].Add(traceIndexToEnergy.Key);
            }

            return bins;
        }
    }
}
