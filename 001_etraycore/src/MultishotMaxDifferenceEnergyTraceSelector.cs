using System.Collections.Generic;
using System.Linq;
///<summary>Namensraum core </summary>
namespace etray_core
{	
	///<summary> Selektiert aus einer Trace-Liste den Trace mit der höchsten Spannungsdifferenz zum passenden Referenz-Trace</summary>
	public class MultishotMaxDifferenceEnergyTraceSelector 
	    : etray_core.Capture.IFaultTraceSelector
	{        
		/// <summary>
		/// Picks the trace differing most from the reference trace. The steps are: difference
		/// energy per trace, sorting into 128 bins, emptying the lowest bin, choosing the most
		/// common bin, and merging that bin's traces into one trace.
		/// </summary>
		public Util.TraceData generateOptimalFaultTrace(
			List<Util.TraceData> rawFaultTraceList
			, Util.TraceData tdrTrace)
		{
			// Erste Berechnungen (mehrfachen Wechsel der Datenstruktur hinnehmen, Performance ist noch ok) ...
			DifferenceEnergyTraceGenerator differenceEnergyTraceGenerator 
				= new DifferenceEnergyTraceGenerator();
			
			Dictionary<int, uint> differenceEnergyTraceList
				= differenceEnergyTraceGenerator.generateDifferenceEnergyTraceList(tdrTrace, rawFaultTraceList);

			
			// Binning der Datenhaltung
			etray_core.Capture.IEnergyBinner energyBinner
			= new etray_core.Capture.EnergyBinner();
			
			Dictionary<int, List<int>> traceEnergyValueBins
				= energyBinner.binFaultTraceEnergies(128, differenceEnergyTraceList);
			
			// removing error trace 
			int errorKey = traceEnergyValueBins.Keys.Min();
			traceEnergyValueBins[errorKey] = new List<int>();
			
			// Suchen der maximalen Spannungsdifferenz ...
			etray_core.Capture.IEnergyBinFinder energyBinFinder 
				= new etray_core.Capture.MostCommonEnergyBinFinder();
			
			int selectedBinKeyUInt = energyBinFinder.getSelectedEnergyBinIndex(traceEnergyValueBins);
			
			// Besten Trace aus der ursprünglichen Liste extrahieren...	
			etray_core.Capture.IFaultTraceExtractor faultTraceExtractor
				= new etray_core.Capture.FaultTraceExtractor();
			
			// The bin holds indices into rawFaultTraceList, so the list must be the same one that
			// was binned.
			List<Util.TraceData> selectedTraceList = faultTraceExtractor.extractFaultTracesByIndex(rawFaultTraceList, traceEnergyValueBins[selectedBinKeyUInt]);
				
				// Mehrfachwechsel der Datenstruktur von Dictionary<UInt32, List<int>> nach List<int> nach List<int> zurück nach Dictionary<UInt32, List<int>> 
				// Aufgrund fehlender Methodenoverloadings des FaultTraceExtractors.
			
			// Bestimme alle gleichen Traces im Strom ...
			etray_core.Capture.ICompositeFaultTraceBuilder compositeFaultTraceBluider
				= new etray_core.Capture.CompositeFaultTraceBuilder();
			
			Util.TraceData tempCompositeMaxDiffFaultTrace = compositeFaultTraceBluider.buildCompositeFaultTrace(selectedTraceList);
			
			// Returns a clone, so the caller does not share the builder's instance.
			return tempCompositeMaxDiffFaultTrace.clone();
		}
	}
}
