/*
 * Computes the mean power of a trace of 8-bit samples centred on 128: each sample is shifted into
 * -128..127, squared and summed, and the sum is divided by the sample count with integer
 * truncation.
 */
using etray_core.Capture;
using System;

namespace etray_core.Capture
{
    public class BipolarTraceDataEnergyCalculator : ITraceDataEnergyCalculator
    {
        public uint calculateTraceEnergy(Util.TraceData td)
        {
            uint energy = 0;
            int sample = 0;
            for (int i = 0; i < td.Count; i++)
            {
                sample = td.TraceBuffer[i];
                // For example, samples 130 and 126 become 2 and -2, giving 4 + 4 = 8, and 8 / 2 =
                // 4.
                sample -= 128;
                energy = energy + Convert.ToUInt32(sample * sample);
            }
            uint divisorTemp = Convert.ToUInt32(td.Count);
            uint trEnergy = energy / divisorTemp;
            return trEnergy;
        }
    }
}
