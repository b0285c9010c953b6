/*
 * Weights each bin's count by its one-based position.
 */
using System.Collections.Generic;
using System;

namespace etray_core
{
	public class TraceEnergyProductListGenerator : IEnergyBinValueListGenerator
	{
		public TraceEnergyProductListGenerator ()
		{}
		public List<uint> generateEnergyBinValueList (System.Collections.Generic.Dictionary<int, int> inputDictionary)
		{
			List<uint> returnList = new List<uint>();
			for (int i = 0; i < inputDictionary.Count; i++) {
				int currentBinIndex = i+1;
				// Keys must run from 0 to Count-1; for example {0:4, 1:2} gives [4, 4].
				returnList.Add(Convert.ToUInt32(inputDictionary[i] * currentBinIndex));
			}
			return returnList;
		}
	}
}
