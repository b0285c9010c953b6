/*
 * Scores how far a fault trace differs from a TDR trace as the mean absolute difference between
 * their samples. Each trace is first converted using its own calculated offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static etray_core.Util;
using etray_core.Capture;

namespace etray_core
{
    public class BipolarDifferenceStrategy : ITraceSampleDifferenceStrategy
    {
        protected ITraceDataConverter _tdConv;
        protected ITraceOffsetCalculator _traceOffsetCalc;

        public BipolarDifferenceStrategy(ITraceDataConverter tdConv, ITraceOffsetCalculator traceOffsetCalc)
        {
            _tdConv = tdConv;
            _traceOffsetCalc = traceOffsetCalc;
        }


        public uint calculateAvgSampleDifference(TraceData faultTrace, TraceData tdrTrace)
        {
            //Need to do a analog to digit conversion first
            List<int> tdrTraceConv = _tdConv.convertTrace(tdrTrace, _traceOffsetCalc.calculateOffset(tdrTrace));
            List<int> faultTraceConv = _tdConv.convertTrace(faultTrace, _traceOffsetCalc.calculateOffset(faultTrace));
            
            uint sumOfSampleDiffs = 0;

            // Walks the length of the fault trace, so the converted TDR list must be at least as
            // long.
            for (int i = 0; i < faultTraceConv.Count; ++i)
            {
                //Use abs on difference so that 5+-3 has the same magnitude in
                //the eyes of the search location database.
                uint diff = Convert.ToUInt32(Math.Abs(faultTraceConv[i] - tdrTraceConv[i]));
                sumOfSampleDiffs += diff;
            }

            uint numTotalSamples = Convert.ToUInt32(faultTraceConv.Count);
            // Integer division truncates: fault samples 5 and -2 against TDR samples 0 and 0 sum
            // to 7 and give 3.
            return sumOfSampleDiffs / numTotalSamples;
        }
    }
}
