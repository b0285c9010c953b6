/*
 * Computes a table of energies for raw fault traces, keyed by int. The table has the same shape as
 * the input to IEnergyBinner.binFaultTraceEnergies.
 */
using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface IFaultTraceEnergyTableBuilder
    {
        Dictionary<int, uint> CalculateFaultTraceEnergies(List<TraceData> rawFaultTraceList);
    }
}
