using System;
using System.Collections.Generic;
using System.Linq;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Samples are unsigned bytes centred on 128. Each one is shifted to a signed value before
    /// subtracting.
    /// </summary>
    public class DifferenceEnergyTraceGenerator
    {
        private const int ZERO = 128;

        ///<summary>
        /// Generates one mean difference energy value per fault trace,
        /// measured against the TDR trace.
        ///</summary>
        public Dictionary<int, uint> generateDifferenceEnergyTraceList(TraceData tdrTrace,
                                                                       List<TraceData> rawFaultTraceList)
        {
            uint differenceEnergy = 0;
            int tdrDifferenceEnergy = 0;
            int faultTraceDifferenceEnergy = 0;
            int differenceEnergyDelta = 0;
            Dictionary<int, uint> faultTraceDifferenceEnergyMap = new Dictionary<int, uint>();
            List<TraceData> differenceEnergyTraceList = new List<TraceData>();


            //Note: Delta is calculated to avoid overflow!
            //iterate over trace or traces
            for (int j = 0; j < rawFaultTraceList.Count; ++j)
            {
                //iterate over one trace
                for (int i = 0; i < tdrTrace.Count; ++i)
                {
                    tdrDifferenceEnergy = tdrTrace.TraceBuffer[i] - ZERO;
                    faultTraceDifferenceEnergy = rawFaultTraceList[j].TraceBuffer[i] - ZERO;
                    // Each delta stays within -255..255, so its square is at most 65025 and never
                    // negative, which lets the conversion to uint succeed.
                    differenceEnergyDelta = tdrDifferenceEnergy - faultTraceDifferenceEnergy;

                    differenceEnergy += Convert.ToUInt32(differenceEnergyDelta * differenceEnergyDelta);
                }
                // Integer division truncates the mean. For example, a sum of 1000 over 300 samples
                // gives 3. Every fault trace must be at least as long as the TDR trace.
                UInt32 traceLength = Convert.ToUInt32(tdrTrace.Count); //one division per trace
                //generate one difference energy value for the trace
                faultTraceDifferenceEnergyMap[j] = differenceEnergy / traceLength;
                differenceEnergy = 0;
            }
            return faultTraceDifferenceEnergyMap;
        }
    }
}
