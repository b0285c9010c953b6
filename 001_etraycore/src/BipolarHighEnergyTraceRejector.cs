/*
 * Filters a list of keyed traces and keeps only those whose bipolar energy lies below the
 * threshold given to the base class.
 */
using System.Collections.Generic;
using System;
///<summary>Namensraum core</summary>
namespace etray_core
{
	public class BipolarHighEnergyTraceRejector : HighEnergyTraceRejector
	{
		public BipolarHighEnergyTraceRejector(
			IBipolarTraceEnergyCalculator bpEnergyCalculator, 
			double energyThreshold
		) : base(bpEnergyCalculator, energyThreshold)
		{}
		
		public override List<KeyValuePair<int, List<int>>> rejectHighEnergyTraces(List<KeyValuePair<int, List<int>>> inputTraces)
		{
			List<KeyValuePair<int, List<int>>> acceptedTraces = new List<KeyValuePair<int, List<int>>>();
			
			// Traces keep their input order and keys, and an empty input gives an empty list.
			for(int i=0; i<inputTraces.Count; i++)
			{
				KeyValuePair<int, List<int>> currentKeyValuePair = inputTraces[i];
				
			    uint temporaryEnergyValueUint32 = _bpEnegyCalculator.calculateEnergy(currentKeyValuePair.Value);
				
				double currentCalculatedEnergy = Convert.ToDouble(temporaryEnergyValueUint32);
				
				// The comparison is strict, so a trace whose energy equals the threshold is
				// dropped.
				if( currentCalculatedEnergy < _highEnergyThreshold)
				{
					acceptedTraces.Add(currentKeyValuePair);
				}
			}
			
			return acceptedTraces;
		}
	}	
}
