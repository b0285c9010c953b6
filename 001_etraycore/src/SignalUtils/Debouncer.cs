/*
 * Debounces a signal of any type. A new input becomes the debounced value only after it has been
 * set requiredSamples times in a row.
 */
using System;
using System.Collections.Generic;

namespace SignalUtils
{
    public class Debouncer<O>
    {
        private readonly int _requiredSamples;
        private O _debouncedSignal;
        private O _currentSignal;
        private int _totalSamples;

        public Debouncer(int requiredSamples, O initialDebouncedSignal)
        {
            _requiredSamples = requiredSamples;
            _debouncedSignal = _currentSignal = initialDebouncedSignal;
            _totalSamples = 0;
        }

        public O DebouncedSignal
        {
            get
            {
                return _debouncedSignal;
            }
        }
        public O InputSample
        {
            get
            {
                return _currentSignal;
            }
            set
            {
                // A changed sample restarts the run at 1 and a repeated sample extends it, using
                // the type's default equality.
                if (!EqualityComparer<O>.Default.Equals(value, _currentSignal))
                {
                    _totalSamples = 1;
                }
                else
                {
                    ++_totalSamples;
                }

                _currentSignal = value;

                // With requiredSamples 3 and an initial value of false, three true samples give
                // counts 1, 2 and 3 and publish true, then the count resets. A setting of 1 or
                // less publishes every sample.
                if (_totalSamples >= _requiredSamples)
                {
                    _totalSamples = 0;
                    _debouncedSignal = _currentSignal;
                }
            }
        }
    }
}
