/*
 * Swaps a stored value under a lock and returns the previous value. Each T gets its own lock,
 * since static fields belong to each closed generic type.
 */
using System;

namespace etray_core
{
    public static class Interlocked64<T>
    {
        private static Object _exchangeObject = new Object();
        private static Object _compareExchangeObject = new Object();

        public static T Exchange(ref T location1, T value)
        {
            T currentValue;
            lock (_exchangeObject)
            {
                currentValue = location1;
                location1 = value;
            }
            return currentValue;
        }
    }
}
