/*
 * Picks the energy bin whose generated value is largest. The counter turns the input into a
 * trace-count dictionary, the generator turns that into bin values, and the result is the position
 * of the maximum in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using etray_core.Capture;

namespace etray_core
{
    public class DominantEnergyBinFinder : IEnergyBinFinder
    {
        protected EnergyTraceListCounter _energyTraceListCounter;
        protected IEnergyBinValueListGenerator _energyBinValueGenerator;

        public DominantEnergyBinFinder(EnergyTraceListCounter energyTraceListCounter, IEnergyBinValueListGenerator energyBinValueGenerator)
        {
            _energyTraceListCounter = energyTraceListCounter;
            _energyBinValueGenerator = energyBinValueGenerator;
        }

        #region IEnergyBinFinder Members

        public int getSelectedEnergyBinIndex(Dictionary<int, List<int>> inputEnergyToTraceNumberListDictionary)
        {
            Dictionary<int, int> energyTraceCountDictionary = _energyTraceListCounter.getEnergyTraceCountDictionary(inputEnergyToTraceNumberListDictionary);
            List<UInt32> energyBinValueList = _energyBinValueGenerator.generateEnergyBinValueList(energyTraceCountDictionary);
            // IndexOf returns the first position holding the maximum, so ties go to the lowest
            // index; for values 3, 7, 7, 2 the result is 1. An empty list makes Max throw.
            int maxIndex = energyBinValueList.IndexOf(energyBinValueList.Max());
            return maxIndex;
        }

        #endregion
    }
}
