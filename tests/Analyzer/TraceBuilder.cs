using System;

namespace etray.tests.Analyzer
{
    /// <summary>Builds synthetic TDR traces: a start pulse and bumps at known places.</summary>
    internal class TraceBuilder
    {
        private readonly double[] samples;

        public TraceBuilder(int length)
        {
            samples = new double[length];
        }

        /// <summary>Adds a smooth bump of the given height (negative for a dip) centred at pos.</summary>
        public TraceBuilder Bump(int pos, double height, double width)
        {
            for (int i = 0; i < samples.Length; i++)
            {
                double d = (i - pos) / width;
                samples[i] += height * Math.Exp(-d * d);
            }
            return this;
        }

        public int[] Build()
        {
            int[] trace = new int[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                trace[i] = (int)Math.Round(Math.Max(-127, Math.Min(127, samples[i])));
            return trace;
        }
    }
}
