/*
 * Doubles the range when the requested samples would fill at least 75% of the quantized range, and
 * otherwise keeps it.
 */
using System;

namespace etray_core.Capture
{
    public class MultishotRangeRoundingStrategy : IRangeRoundingStrategy
    {
        protected readonly double _maxPercentRangeUsageBeforeRounding = 0.75;
        protected readonly int _roundUpRangeScalingFactor = 2;

        public MultishotRangeRoundingStrategy()
        {
        }

        public int calculateRangeRoundingFactor(int initiallyRequestedSamples, int quantizedSamples)
        {
            double doubleInitiallyRequestedSamples = Convert.ToDouble(initiallyRequestedSamples);
            double doubleQuantizedSamples = Convert.ToDouble(quantizedSamples);

            // E.g. 800 of 1000 is 0.8, so 2; 500 of 1000 is 0.5, so 1; a positive request over a
            // zero quantized count is infinity, so 2.
            if ((doubleInitiallyRequestedSamples / doubleQuantizedSamples) >= _maxPercentRangeUsageBeforeRounding)
            {
                return _roundUpRangeScalingFactor;
            }

            return 1;
        }
    }
}
