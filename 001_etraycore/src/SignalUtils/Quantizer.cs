/*
 * Maps a continuous input to a discrete level of any type O through a list of half-open intervals.
 * Each QuantizedThreshold pairs a [lower, upper) interval with its level, and its constructor
 * rejects empty or inverted intervals. Quantize scans the list in order and returns the level of
 * the first interval that contains the input, so list order decides when intervals overlap. An
 * input outside every interval, or an empty list, yields default(O). The list is kept by
 * reference, so later changes the caller makes to it affect quantization.
 */
using System;
using System.Collections.Generic;

namespace SignalUtils
{
    public class Quantizer<O>
    {
        protected List<QuantizedThreshold<O>> _thresholdList;

        public Quantizer(List<QuantizedThreshold<O>> thresholdList)
        {
            _thresholdList = thresholdList;
        }

        /// <summary>
        /// Return the quantized level for a given input. If the input falls outside of the
        /// defined thresholds' bounds, returns default(O).
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public O Quantize(double input)
        {
            foreach (QuantizedThreshold<O> threshold in _thresholdList)
            {
                // With [0,1)→A and [1,2)→B, input 1.0 fails the first test because it is not below
                // 1, and matches B. NaN fails every comparison and falls through to default(O).
                if (input >= threshold.LowerBoundInclusive &&
                    input < threshold.UpperBoundExclusive
                    )
                {
                    return threshold.QuantizedLevel;
                }
            }

            return default(O);
        }
    }

    public class QuantizedThreshold<O>
    {
        private double _lowerBoundInclusive;
        private double _upperBoundExclusive;
        private O _quantizedLevel;

        public QuantizedThreshold(double lowerBoundInclusive,
                                  double upperBoundExclusive,
                                  O quantizedLevel
                                 )
        {
            // Equal bounds are rejected as well, since [x,x) could never match any input.
            if (lowerBoundInclusive >= upperBoundExclusive)
            {
                throw new System.ArgumentException(
                        "lowerBoundInclusive is >= upperBoundExclusive");
            }
            if (upperBoundExclusive <= lowerBoundInclusive)
            {
                throw new System.ArgumentException(
                        "upperBoundExclusive is <= lowerBoundInclusive");
            }
            _lowerBoundInclusive = lowerBoundInclusive;
            _upperBoundExclusive = upperBoundExclusive;
            _quantizedLevel = quantizedLevel;
        }

        public double LowerBoundInclusive
        {
            get
            {
                return _lowerBoundInclusive;
            }
        }

        public double UpperBoundExclusive
        {
            get
            {
                return _upperBoundExclusive;
            }
        }

        public O QuantizedLevel
        {
            get
            {
                return _quantizedLevel;
            }
        }
    }
}
