/*
 * Maps the range's trace time in microseconds to a default fault trace index using a fixed table;
 * for example, 5.12 gives 11. Keys must match exactly as doubles, so any other trace time throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class RangeDependentFaultTraceIndexSelectorStrategy : IFaultTraceIndexSelectorStrategy
    {
        protected AbstractRange _range;

        protected Dictionary<double, int> _rangeUSec_to_traceIndex = new Dictionary<double, int>
        {
            {1.28, 47},
            {2.56, 23},
            {5.12, 11},
            {10.24, 5},
            {20.48, 2},
            {40.96, 1},
            {81.92, 1},
            {163.84, 1},
            {327.68, 1},
            {655.36, 1}
        };

        public RangeDependentFaultTraceIndexSelectorStrategy(AbstractRange range)
        {
            _range = range;
        }

        public int selectDefaultFaultTraceIndex()
        {            
            return _rangeUSec_to_traceIndex[_range.TraceTimeUSec];
        }
    }
}
