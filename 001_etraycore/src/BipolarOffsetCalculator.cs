using System;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Finds the zero line of a bipolar trace as the rounded mean of all its samples: the positive
    /// and negative swings of the echo cancel out in the mean, leaving the level the trace swings
    /// around. The result is a sample value, e.g. 130 for a trace sitting two counts above the
    /// nominal 128.
    /// </summary>
    public class BipolarOffsetCalculator : ITraceOffsetCalculator
    {
        /// <summary>
        /// The level of an unsigned 8-bit sample with no signal, returned for an empty trace.
        /// </summary>
        private const int NOMINAL_ZERO_LINE_SAMPLE_VALUE = 128;

        public int calculateOffset(TraceData tdrTraceData)
        {
            int step = Math.Max(1, (int)tdrTraceData.StepWidth);
            long total = 0;
            int samples = 0;
            for (int k = 0; k < tdrTraceData.Count; k++)
            {
                int position = tdrTraceData.StartFilled + k * step;
                if (position < 0 || position >= tdrTraceData.TraceBuffer.Length)
                {
                    break;
                }
                total += tdrTraceData.TraceBuffer[position];
                samples++;
            }
            if (samples == 0)
            {
                return NOMINAL_ZERO_LINE_SAMPLE_VALUE;
            }
            return Convert.ToInt32(Math.Round(((double)total) / samples));
        }
    }
}
