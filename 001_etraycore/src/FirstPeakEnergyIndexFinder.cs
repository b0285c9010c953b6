/*
 * Finds the first peak in a list of energy-bin/trace-count pairs and returns that bin's key. If no
 * peak is found, it returns 1.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class FirstPeakEnergyIndexFinder : IEnergyBinIndexFinder
    {
        #region IEnergyBinIndexFinder Members

        public int findOptimalEnergyBinIndex(List<KeyValuePair<int, int>> energyBinIndextoTraceCountPairList)
        {
            int energyBinIndexToUse = 1;
            int const_current = 1;

            // Only positions 1 to Count-2 are visited, so each one has a previous and a next
            // neighbour; a list of fewer than three pairs skips the loop and yields 1.
            for (int i = const_current; i < energyBinIndextoTraceCountPairList.Count - energyBinIndexToUse; ++i)
            {
                #region get traces at current, prev and next energy bins
                int traceCountAtCurrentEnergyBin, traceCountAtNextEnergyBin, traceCountAtPreviousEnergyBin;
                KeyValuePair<int, int> previousEnergyBinIndextoTraceCountPair = energyBinIndextoTraceCountPairList[i - const_current];
                traceCountAtPreviousEnergyBin = previousEnergyBinIndextoTraceCountPair.Value;

                KeyValuePair<int, int> currentEnergyBinIndextoTraceCountPair = energyBinIndextoTraceCountPairList[i];
                traceCountAtCurrentEnergyBin = currentEnergyBinIndextoTraceCountPair.Value;


                KeyValuePair<int, int> nextEnergyBinIndextoTraceCountPair = energyBinIndextoTraceCountPairList[i + energyBinIndexToUse];
                traceCountAtNextEnergyBin = nextEnergyBinIndextoTraceCountPair.Value;

                int currentEnergyBinIndex = energyBinIndextoTraceCountPairList[i].Key;
                #endregion

                #region find first peak.
                // At the first position only the next bin is compared, so a count that falls from
                // position 1 to position 2 is a peak even when position 0 is higher; position 0
                // itself is never returned.
                if (i == const_current)
                {
                    if (traceCountAtCurrentEnergyBin > traceCountAtNextEnergyBin)
                    {
                        return currentEnergyBinIndex;
                    }
                }
                else
                {
                    if (i < energyBinIndextoTraceCountPairList.Count - energyBinIndexToUse)
                    {
                        // Later positions need a strict local maximum, so a plateau of equal
                        // counts does not qualify. For counts 5, 3, 7, 2 with keys 0 to 3,
                        // position 1 fails (3 is not above 7) and position 2 returns key 2.
                        if ((traceCountAtCurrentEnergyBin > traceCountAtPreviousEnergyBin) &&
                             (traceCountAtCurrentEnergyBin > traceCountAtNextEnergyBin))
                        {
                            return currentEnergyBinIndex;
                        }
                    }
                }
                #endregion
            }

            // The fallback is the literal value 1, not the key stored at position 1.
            return 1;
        }

        #endregion
    }
}
