/*
 * For each zeroed fault trace, computes the mean squared difference from the zeroed TDR trace and
 * returns it paired with that trace's ID, in input order.
 */
namespace etray_core {

    using System;
    using System.Collections.Generic;

    public class ZeroedDifferenceEnergyGenerator {

        public List<KeyValuePair<int, uint>> calculateDifferenceEnergy(List<KeyValuePair<int, List<int>>> zeroedFaultTraces,
            List<int> zeroedTDRTrace) {
                List<KeyValuePair<int, uint>> differenceEnergyList = new List<KeyValuePair<int, uint>>();

                zeroedFaultTraces.ForEach(zeroedFaultTrace => {

                    int faultTraceID = zeroedFaultTrace.Key;
                    List<int> zeroedTrace = zeroedFaultTrace.Value;
                    uint energy = 0;

                    // The loop length comes from the fault trace, so the TDR list must be at least
                    // as long.
                    for (int i=0; i<zeroedTrace.Count; i++) {
                        int difference = zeroedTDRTrace[i] - zeroedTrace[i];
                        // For example, a TDR of [3,5] and a trace of [1,5] give 4+0=4.
                        energy += Convert.ToUInt32(difference * difference);
                    }

                    // Integer division truncates, so the example above averages to 2 and 5/2 would
                    // give 2. An empty trace makes the divisor 0, which throws.
                    uint averageEnergy = Convert.ToUInt32(energy / zeroedTrace.Count);

                    differenceEnergyList.Add(new KeyValuePair<int,uint>(faultTraceID, averageEnergy));
                });

                return differenceEnergyList;
        }
    }
}
