/*
 * Measures how far a fault trace departs from a TDR trace as the average absolute difference of
 * their samples, returned as an unsigned whole number.
 */
using System;

using static etray_core.Util;

namespace etray_core
{
    public class UnipolarDifferenceStrategy : ITraceSampleDifferenceStrategy
    {
        #region ITraceSampleDifferenceStrategy Members

        public uint calculateAvgSampleDifference(TraceData faultTrace, TraceData tdrTrace)
        {
            uint avgSdiff = 0;
            int faultSample, tdrSample;

            // Both traces are indexed up to faultTrace.Count, so the TDR trace must hold at least
            // as many samples as the fault trace.
            for (int i = 0; i < faultTrace.Count; i++)
            {
                faultSample = Convert.ToInt32(faultTrace.TraceBuffer[i]);
                tdrSample = Convert.ToInt32(tdrTrace.TraceBuffer[i]);
                avgSdiff += Convert.ToUInt32(System.Math.Abs(faultSample - tdrSample));
            }

            avgSdiff = Convert.ToUInt32((avgSdiff / faultTrace.Count));

            return avgSdiff;
        }

        #endregion
    }
}
