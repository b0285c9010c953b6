using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    /// <summary>
    /// Reads in a List of raw traces, and builds a table of energy levels indexed 
    /// by the raw trace index.
    /// </summary>
    public class FaultTraceEnergyTableBuilder : IFaultTraceEnergyTableBuilder
    {
        protected ITraceDataEnergyCalculator TraceDataEnergyCalculator;

        public FaultTraceEnergyTableBuilder(ITraceDataEnergyCalculator traceDataEnergyCalculator)
        {
            TraceDataEnergyCalculator = traceDataEnergyCalculator;
        }

        public Dictionary<int, uint> CalculateFaultTraceEnergies(List<TraceData> rawFaultTraceList)
        {
            Dictionary<int, uint> faultTraceEnergies = new Dictionary<int, uint> ();
            for ( int ix = 0; ix < rawFaultTraceList.Count; ix++)
            {
                // Keys are the positions in the input list, so an empty list gives an empty table.
                faultTraceEnergies[ix] = TraceDataEnergyCalculator.calculateTraceEnergy( rawFaultTraceList[ix]);
            }
            return faultTraceEnergies;
        }

    }
}
