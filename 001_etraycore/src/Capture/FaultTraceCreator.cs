/*
 * Builds one composite fault trace from a list of raw fault traces. It first gives each trace an
 * energy value with a bipolar calculator, then bins those energies with a bin parameter of 128 and
 * picks the most common bin. The traces listed in that bin are pulled from the raw list and merged
 * into a composite. The composite is returned as a clone.
 */
namespace etray_core.Capture {

    using System.Collections.Generic;

    using static etray_core.Util;

    public class FaultTraceCreator : IFaultTraceCreator {

        public TraceData CreateFaultTrace(List<TraceData> rawFaultTraceList) {

            ITraceDataEnergyCalculator tdec = new BipolarTraceDataEnergyCalculator();
            IFaultTraceEnergyTableBuilder fttb = new FaultTraceEnergyTableBuilder(tdec);

            Dictionary<int, uint> ftEnergies = fttb.CalculateFaultTraceEnergies(rawFaultTraceList);

            IEnergyBinner eb = new EnergyBinner();
            // Each key of the result is a bin index, and each value is the list of indices used to
            // pull traces from rawFaultTraceList.
            Dictionary<int, List<int>> binnedEnergies = eb.binFaultTraceEnergies(128, ftEnergies);

            IEnergyBinFinder ebf = new MostCommonEnergyBinFinder();
            int binIndex = ebf.getSelectedEnergyBinIndex(binnedEnergies);

            IFaultTraceExtractor ftex = new FaultTraceExtractor();
            List<TraceData> selectedForCompositeTraces = ftex.extractFaultTracesByIndex(rawFaultTraceList, binnedEnergies[binIndex]);

            ICompositeFaultTraceBuilder cftb = new CompositeFaultTraceBuilder();
            TraceData faultTrace = cftb.buildCompositeFaultTrace(selectedForCompositeTraces);

            // clone output FaultTrace, so that sources can't get modified by other instances
            // on the object graph...
            return faultTrace.clone();
        }
    }
}
