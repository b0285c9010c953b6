/*
 * Abstract base for filters that drop high-energy traces from a list of key and sample-list pairs.
 * Subclasses use the energy calculator and threshold fixed at construction.
 */
using System.Collections.Generic;

namespace etray_core
{
    public abstract class HighEnergyTraceRejector
    {
        protected IBipolarTraceEnergyCalculator _bpEnegyCalculator;
        protected double _highEnergyThreshold;

        public abstract List<KeyValuePair<int, List<int>>> rejectHighEnergyTraces(List<KeyValuePair<int, List<int>>> inputTraces);

        public HighEnergyTraceRejector(IBipolarTraceEnergyCalculator bpEnergyCalculator, double energyThreshold)
        {
            _bpEnegyCalculator = bpEnergyCalculator;
            _highEnergyThreshold = energyThreshold;
        }

        
    }
}
