using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Finds the first peak of the energy histogram after smoothing it with a sliding window, so a
    /// single bin that happens to hold one trace more than its neighbours does not count as a peak
    /// on its own.
    /// </summary>
    public class WindowedEnergyBinFinder : IEnergyBinIndexFinder
    {
        /// <summary>
        /// Bins on each side of a bin that are added to its windowed count; 1 gives a window of
        /// three bins.
        /// </summary>
        protected readonly int _halfWindow;

        public WindowedEnergyBinFinder() : this(1) { }

        public WindowedEnergyBinFinder(int halfWindow)
        {
            _halfWindow = (halfWindow < 0) ? 0 : halfWindow;
        }

        /// <summary>
        /// Walks the windowed counts from the lowest energy upwards and stops at the first one that
        /// is not below its left neighbour and above its right neighbour. Within that window the
        /// bin holding the most traces is returned (the lowest on a tie), so the result is always
        /// a bin with traces. Returns -1 when no bin holds a trace, including an empty list.
        /// Example: counts 0,2,3,1,0,4,5 give windowed counts 2,5,6,4,5,9,9; the first peak is at
        /// the third bin, and its window 2,3,1 gives that bin's key.
        /// </summary>
        public int findOptimalEnergyBinIndex(List<KeyValuePair<int, int>> energyBinIndextoTraceCountPairList)
        {
            int count = energyBinIndextoTraceCountPairList.Count;
            int[] windowed = new int[count];
            for (int i = 0; i < count; i++)
            {
                int sum = 0;
                for (int j = i - _halfWindow; j <= i + _halfWindow; j++)
                {
                    if (j >= 0 && j < count)
                    {
                        sum += energyBinIndextoTraceCountPairList[j].Value;
                    }
                }
                windowed[i] = sum;
            }

            for (int i = 0; i < count; i++)
            {
                if (windowed[i] <= 0)
                {
                    continue;
                }
                bool notBelowLeft = (i == 0) || (windowed[i] >= windowed[i - 1]);
                bool aboveRight = (i == count - 1) || (windowed[i] > windowed[i + 1]);
                if (notBelowLeft && aboveRight)
                {
                    return mostPopulatedBinInWindow(energyBinIndextoTraceCountPairList, i);
                }
            }

            return -1;
        }

        protected int mostPopulatedBinInWindow(List<KeyValuePair<int, int>> energyBinIndextoTraceCountPairList, int center)
        {
            int first = System.Math.Max(0, center - _halfWindow);
            int last = System.Math.Min(energyBinIndextoTraceCountPairList.Count - 1, center + _halfWindow);
            int best = first;
            for (int j = first + 1; j <= last; j++)
            {
                if (energyBinIndextoTraceCountPairList[j].Value > energyBinIndextoTraceCountPairList[best].Value)
                {
                    best = j;
                }
            }
            return energyBinIndextoTraceCountPairList[best].Key;
        }
    }
}
