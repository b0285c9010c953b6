/*
 * Picks the energy bin that holds the most trace indices, reading the dictionary by keys 0 to
 * Count-1.
 */
using etray_core.Capture;
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class MostCommonEnergyBinFinder : IEnergyBinFinder
    {
        #region IEnergyBinFinder Member

        public int getSelectedEnergyBinIndex(Dictionary<int, List<int>> dictEnergyBinIndextoTraceIndexList)
        {
            int result = 0;
            // Key 0 must be present, since it seeds the running maximum.
            int maxCount = dictEnergyBinIndextoTraceIndexList[0].Count;
            for (int i = 0; i < dictEnergyBinIndextoTraceIndexList.Count; i++)
            {
                // The strict comparison keeps the lowest index on a tie, so counts {0:2, 1:5, 2:5}
                // give 1.
                if (dictEnergyBinIndextoTraceIndexList[i].Count > maxCount)
                {
                    maxCount = dictEnergyBinIndextoTraceIndexList[i].Count;
                    result = i;
                }
            }
            return result;
        }

        #endregion
    }
}
