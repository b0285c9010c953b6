/*
 * Detects changes in a stream of values. Each write to Input compares the new value with the last
 * one using the default equality comparer, then stores it. The status therefore describes only the
 * latest write. Starting at false, writing true gives EdgeDetected, and writing true again gives
 * SteadyState. Reading Input or EdgeStatus changes nothing.
 */
using System;
using System.Collections.Generic;

namespace SignalUtils
{

    public class EdgeDetector<T>
    {

        private T _state;

        private EdgeStatus _edgeStatus;

        public EdgeDetector(T initialState)
        {
            _state = initialState;
            _edgeStatus = EdgeStatus.SteadyState;
        }

        public T Input
        {
            get
            {
                return _state;
            }
            set
            {

                if (EqualityComparer<T>.Default.Equals(_state, value))
                {
                    _edgeStatus = EdgeStatus.SteadyState;
                }
                else
                {
                    _edgeStatus = EdgeStatus.EdgeDetected;
                }

                _state = value;
            }
        }

        public EdgeStatus EdgeStatus
        {
            get
            {
                return _edgeStatus;
            }
        }
    }
}
