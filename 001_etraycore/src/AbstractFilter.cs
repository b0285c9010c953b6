using System;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// A digital filter run over the samples of a trace. Only the Count samples the trace holds
    /// are touched: every StepWidth-th buffer position from StartFilled on. Samples are unsigned
    /// bytes around the zero line 128; subclasses filter them as signed values around zero, and
    /// the results are rounded and clipped back to 0..255.
    /// </summary>
    public abstract class AbstractFilter
    {
        protected const int ZERO_LINE_SAMPLE_VALUE = 128;

        /// <summary>
        /// Sampling frequency of the single-shot capture boards.
        /// </summary>
        protected const double SAMPLING_FREQUENCY_MHZ = 100.0;

        /// <summary>
        /// The capture step the filter is made for: one sample every step board samples, so the
        /// sample period is step / 100 MHz.
        /// </summary>
        protected readonly byte _step;

        protected AbstractFilter(byte step)
        {
            _step = step;
        }

        /// <summary>
        /// Filters the trace in place.
        /// </summary>
        public void apply(TraceData td)
        {
            int step = Math.Max(1, (int)td.StepWidth);
            int start = Math.Max(0, td.StartFilled);
            if (td.Count <= 0 || start >= td.TraceBuffer.Length)
            {
                return;
            }

            // Samples that would lie past the end of the buffer do not exist.
            int numberOfSamples = Math.Min(td.Count, (td.TraceBuffer.Length - start + step - 1) / step);
            double[] samples = new double[numberOfSamples];
            for (int k = 0; k < numberOfSamples; k++)
            {
                samples[k] = td.TraceBuffer[start + k * step] - ZERO_LINE_SAMPLE_VALUE;
            }

            filterSamples(samples, Math.Max(1, (int)_step) / SAMPLING_FREQUENCY_MHZ);

            for (int k = 0; k < numberOfSamples; k++)
            {
                double value = Math.Round(samples[k]) + ZERO_LINE_SAMPLE_VALUE;
                td.TraceBuffer[start + k * step] = (byte)Math.Max(0.0, Math.Min(255.0, value));
            }
        }

        /// <summary>
        /// Filters zero-centred samples in place; samplePeriodUSec is the time between two of
        /// them, which grows with the capture step.
        /// </summary>
        protected abstract void filterSamples(double[] samples, double samplePeriodUSec);
    }
}
