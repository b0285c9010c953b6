/*
 * Holds two multishot helpers. A visitor picks the default fault trace, sets its vertical offset
 * and stores it in the container. A terminator decides whether to repeat the cable-end search from
 * how the overall range moved since its last call.
 */
using System;
using etray_core;
using etray_core.Capture;

namespace etray_core
{
    public class MultishotManualTraceContainerVisitor : TraceContainerVisitor
    {
        protected etray_core.Capture.IFaultTraceSelector _manualDefaultTraceSelector;

        public MultishotManualTraceContainerVisitor(etray_core.Capture.IFaultTraceSelector manualSelector)
        {
            _manualDefaultTraceSelector = manualSelector;
        }

        public void visit(TraceContainer tc)
        {
            Util.TraceData defaultLocation = _manualDefaultTraceSelector.generateOptimalFaultTrace(tc.RawFaultTraceList, tc.PrimaryWellTrace);
            
            etray_core.Capture.MultishotDisplayTraceOffsetCalculator  mdtOC = new etray_core.Capture.MultishotDisplayTraceOffsetCalculator();
            defaultLocation.VerticalOffset = mdtOC.calculateOffset(defaultLocation);
            
            // FaultTrace and OptimalFaultTrace each get their own clone() result rather than one
            // shared reference.
            tc.FaultTrace = defaultLocation.clone();
            tc.OptimalFaultTrace = defaultLocation.clone();
        }
    }

    public class MultishotCableEndSearchTerminator : ICableEndSearchTerminator
    {
        protected int _lastRangeOverall;

        /// <summary>
        /// Until a positive range is stored the 5 percent check is skipped; after that a change
        /// under 5 percent stops the search. Otherwise it repeats while the range is under three
        /// quarters of the samples, e.g. 700 against 1000 samples is below 750, so true.
        /// </summary>
        public bool shouldRedoCableEndSearch(int rangeOverall, int rangeInSamples)
        {
            if (_lastRangeOverall > 0)
            {
                Double last = Convert.ToDouble(_lastRangeOverall);
                Double current = Convert.ToDouble(rangeOverall);
                Double percentDifference = Math.Abs(last - current)/last;
                if (percentDifference < .05)
                {
                    _lastRangeOverall = rangeOverall;
                    return false;
                }
            }
            _lastRangeOverall = rangeOverall;
            return rangeOverall < (rangeInSamples - rangeInSamples/4);
        }
    }
}
