/*
 * Reduces a multishot set of fault traces to one composite trace. The raw traces are zeroed around
 * a bipolar offset and grouped, and the TDR trace is zeroed the same way. A difference energy
 * against it is then computed per group. These energies are binned, and a windowed finder picks
 * one bin from the trace count per bin. The indexes held in that bin select raw traces that
 * CompositeFaultTraceBuilder merges. If no bin is found, a copy of the TDR trace is returned
 * instead.
 */
using System.Collections.Generic;
using static etray_core.Util;
using etray_core.Capture;

namespace etray_core
{
    public class MultishotFirstPeakDifferenceEnergyTraceSelector : etray_core.Capture.IFaultTraceSelector
    {
        public TraceData generateOptimalFaultTrace(List<TraceData> rawFaultTraceList, TraceData tdrTrace)
        {


            ITraceDataConverter zeroedTraceDataConverter = new ZeroedTraceDataConverter();
            ITraceOffsetCalculator bipolarTraceOffsetCalculator = new BipolarOffsetCalculator();
            TraceDataListAdapter traceDataListAdapter = new BipolarTraceDataListAdapter(zeroedTraceDataConverter, bipolarTraceOffsetCalculator);

            // Each pair holds a bin key and the positions of the raw traces grouped under it.
            List<KeyValuePair<int, List<int>>> energyBinIndexToFaultTraceIndexListPairList = traceDataListAdapter.convertTraceDataList(rawFaultTraceList);

            BipolarTraceEnergyCalculator bipolarTraceEnergyCalculator = new BipolarTraceEnergyCalculator();

            // The TDR reference uses the same converter and offset calculator, so both sides of
            // the difference share one zero level.
            List<int> normalizedTdrTrace = zeroedTraceDataConverter.convertTrace(tdrTrace, bipolarTraceOffsetCalculator.calculateOffset(tdrTrace));

            ZeroedDifferenceEnergyGenerator zeroedDifferenceEnergyGenerator = new ZeroedDifferenceEnergyGenerator();
            List<KeyValuePair<int, uint>> differenceEnergyTraceList = zeroedDifferenceEnergyGenerator.calculateDifferenceEnergy(energyBinIndexToFaultTraceIndexListPairList, normalizedTdrTrace);

            ZeroedDifferenceEnergyBinner zeroedDifferenceEnergyBinner = new ZeroedDifferenceEnergyBinner();
            // Keys here are energy bins; the index lists are later used directly as positions in
            // rawFaultTraceList.
            List<KeyValuePair<int, List<int>>> energyBinIndexToTraceIndexListPairList = zeroedDifferenceEnergyBinner.binEnergies(differenceEnergyTraceList);

            IEnergyBinIndexFinder firstPeakEnergyBinIndexFinder = new WindowedEnergyBinFinder();

            // Only the count per bin goes to the finder, e.g. bins {2:[0,4,5], 3:[1]} become (2,3)
            // and (3,1).
            List<KeyValuePair<int, int>> energyBinIndexTraceCountPairList = new List<KeyValuePair<int, int>>();
            energyBinIndexToTraceIndexListPairList.ForEach(delegate(KeyValuePair<int, List<int>> energyBinIndexToTraceIndexListPair)
            {
                int energyBinIndex = energyBinIndexToTraceIndexListPair.Key;
                int numberOfTracesInEnergyBin = energyBinIndexToTraceIndexListPair.Value.Count;
                energyBinIndexTraceCountPairList.Add(new KeyValuePair<int, int>(energyBinIndex, numberOfTracesInEnergyBin));
            });

            int firstPeakEnergyBinIndex = firstPeakEnergyBinIndexFinder.findOptimalEnergyBinIndex(energyBinIndexTraceCountPairList);

            // -1 means the finder chose no bin, so the caller gets a copy of the TDR trace instead
            // of a composite.
            if (firstPeakEnergyBinIndex == -1)
            {
                return tdrTrace.clone();
            }

            List<int> indexesOfTracesSelected = new List<int>();
            // If the chosen key occurs more than once, the last matching list wins; if none
            // matches, the list stays empty and no traces are extracted.
            foreach (KeyValuePair<int, List<int>> p in energyBinIndexToTraceIndexListPairList)
            {
                if (p.Key == firstPeakEnergyBinIndex)
                {
                    indexesOfTracesSelected = p.Value;
                }
            }

            IFaultTraceExtractor faultTraceExtractor = new FaultTraceExtractor();
            List<TraceData> selectedFaultTraceList = faultTraceExtractor.extractFaultTracesByIndex(rawFaultTraceList, indexesOfTracesSelected);

            ICompositeFaultTraceBuilder compositeFaultTraceBuilder = new CompositeFaultTraceBuilder();
            TraceData compositeFaultTrace = compositeFaultTraceBuilder.buildCompositeFaultTrace(selectedFaultTraceList);

            // The caller receives a clone, not the builder's result itself.
            return compositeFaultTrace.clone();
        }
    }
}
