using System.Collections.Generic;
namespace etray_core
{
	public class MultishotHighEnergyFaultTraceSelector : etray_core.Capture.IFaultTraceSelector
	{
		/// <summary>
		/// Same pipeline as the max-difference selector. Here no bin is removed, and the choice is
		/// made by the dominant-bin finder.
		/// </summary>
		public Util.TraceData generateOptimalFaultTrace (
			List<Util.TraceData> rawFaultTraceList,
			Util.TraceData tdrTrace
		)
		{
			// Erste Berechnungen (mehrfachen Wechsel der Datenstruktur hinnehmen, Performance ist noch ok) ...
			etray_core.DifferenceEnergyTraceGenerator differenceEnergyTraceGenerator 
				= new DifferenceEnergyTraceGenerator();
			
			Dictionary<int, uint> differenceEnergyTraceList
				= differenceEnergyTraceGenerator.generateDifferenceEnergyTraceList(tdrTrace, rawFaultTraceList);

			
			// Binning der Datenhaltung
			etray_core.Capture.IEnergyBinner energyBinner
				= new etray_core.Capture.EnergyBinner();
			
			Dictionary<int, List<int>> traceEnergyValueBins
				= energyBinner.binFaultTraceEnergies(128, differenceEnergyTraceList);

			// vorkommen der bins.
			EnergyTraceListCounter binOccurrenceCounter 
				= new EnergyTraceListCounter();
			
			// kalkukation der maximal werte für jedes vorkomme im bin
			IEnergyBinValueListGenerator binMaxValueGenerator = new TraceEnergyProductListGenerator();

			
			// The finder uses bin counts together with count times bin number. This gives bins of
			// higher energy more weight than a plain count would.
			etray_core.Capture.IEnergyBinFinder energyBinFinder 
				= new DominantEnergyBinFinder(binOccurrenceCounter, binMaxValueGenerator);
			
			int selectedBinKeyUInt = energyBinFinder.getSelectedEnergyBinIndex(traceEnergyValueBins);
			
			
			// Besten Trace aus der ursprünglichen Liste extrahieren...	
			etray_core.Capture.IFaultTraceExtractor faultTraceExtractor
				= new etray_core.Capture.FaultTraceExtractor();
			
			// The indices refer to rawFaultTraceList, so the list must stay unchanged between
			// binning and extraction.
			List<Util.TraceData> selectedTraceList = faultTraceExtractor.extractFaultTracesByIndex(rawFaultTraceList, traceEnergyValueBins[selectedBinKeyUInt]);
				
			// Mehrfachwechsel der Datenstruktur von Dictionary<UInt32, List<int>> nach List<int> nach List<int> zurück nach Dictionary<UInt32, List<int>> 
			// Aufgrund fehlender Methodenoverloadings des FaultTraceExtractors. 
			
			etray_core.Capture.ICompositeFaultTraceBuilder compositeFaultTraceBluider
				= new etray_core.Capture.CompositeFaultTraceBuilder();
			
			Util.TraceData tempCompositeMaxDiffFaultTrace = compositeFaultTraceBluider.buildCompositeFaultTrace(selectedTraceList);
			
			// Returns a clone, so the composite is not shared with the builder.
			return tempCompositeMaxDiffFaultTrace.clone();
		}
	}
}
