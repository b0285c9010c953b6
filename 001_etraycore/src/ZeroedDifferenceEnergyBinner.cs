/*
 * Groups trace indices into fixed-width buckets by difference energy. It produces one entry per
 * bucket in ascending bucket order, each holding the indices whose energy falls in that bucket.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class ZeroedDifferenceEnergyBinner
    {
        public List<KeyValuePair<int, List<int>>> binEnergies(List<KeyValuePair<int, uint>> traceIndexDiffEnergyPairList) 
        {
            List<KeyValuePair<int, List<int>>> results = new List<KeyValuePair<int, List<int>>>();
            int maxEnergyIndex = 16384;
            int binWidth = 128;

            // 16384 / 128 gives 128 bins covering energies 0 to 16383; for example, an energy of
            // 300 lands in bin 2 (256 to 383). Energies of 16384 or more land in no bin and are
            // dropped. Empty bins are still emitted, so the result always has 128 entries.
            int totalNumBins = maxEnergyIndex / binWidth;
            
            for (int currentBinNum = 0; currentBinNum < totalNumBins; currentBinNum++)
            {
                uint MIN_BIN_ENERGY = (uint) (currentBinNum * binWidth);
                uint MAX_BIN_ENERGY = (uint) (MIN_BIN_ENERGY + binWidth);

                List<int> currentTraceIndexList = new List<int>();
               
                // Each bin rescans the whole input list, so work grows with bins times pairs.
                // Within a bin, indices keep their input order.
                traceIndexDiffEnergyPairList.ForEach(traceIndexEnergyPair =>
                    {
                        int traceIndexKey = traceIndexEnergyPair.Key;
                        uint difference = traceIndexEnergyPair.Value;

                        if(difference >= MIN_BIN_ENERGY && difference < MAX_BIN_ENERGY)
                        {
                             currentTraceIndexList.Add(traceIndexKey);
                        }
                    }
                );

                results.Add(new KeyValuePair<int, List<int>>(currentBinNum, currentTraceIndexList));
            }

            return results;
        }
    }
}
