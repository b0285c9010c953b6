/*
 * Computes a trace's mean power as the sum of squared samples divided by the sample count, using
 * integer division; for example, samples 3 and -4 give (9 + 16) / 2 = 12.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    public class BipolarTraceEnergyCalculator : IBipolarTraceEnergyCalculator
    {
        #region IBipolarTraceEnergyCalculator Members

        public uint calculateEnergy(List <int> bipolarTraceData)
        {
            uint energy = 0;
            foreach (int traceDataSample in bipolarTraceData)
            {
                energy = energy + Convert.ToUInt32(traceDataSample * traceDataSample);
            }
            // An empty list makes this divide by zero and throw.
            uint avgEnergy = Convert.ToUInt32(energy / bipolarTraceData.Count);
            return avgEnergy;
        }

        #endregion
    }
}
