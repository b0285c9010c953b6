/*
 * Computes the offset of a trace from the zero line value 128, using the average of its first five
 * samples.
 */
using System;
using static etray_core.Util;

namespace etray_core.Capture
{
    public class MultishotDisplayTraceOffsetCalculator : ITraceOffsetCalculator
    {
        private const int NUM_FIRST_TDR_SAMPLES = 5;
        private const int ZERO_LINE_SAMPLE_VALUE = 128;

        public int calculateOffset(TraceData tdrTraceData)
        {
            int total = 0;
            for (int i = 0; i < NUM_FIRST_TDR_SAMPLES; i++)
            {
                total += tdrTraceData.TraceBuffer[i];
            }
            // Samples 130, 131, 130, 129 and 131 average 130.2, which rounds to 130 and gives an
            // offset of 2. At least five samples are required.
            int average = Convert.ToInt32(Math.Round(((double)total) / NUM_FIRST_TDR_SAMPLES));
            return average - ZERO_LINE_SAMPLE_VALUE;
        }
    }
}
