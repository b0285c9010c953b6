/*
 * Steps through a list of fault traces for auto mode: the container's optimal and secondary
 * compound traces come first, followed by any raw fault traces. Constructing the strategy also
 * switches the container into dual compound trace mode. One index selects the current trace and
 * also drives the caption text. Next and previous wrap around at either end.
 */
using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    public class AutoModeDualFaultTraceIteratorStrategy : IFaultTraceIteratorStrategy
    {
        protected List<TraceData> _faultTraceList;
        /// <summary>
        /// Never assigned, so it stays 0, which selects the first compound trace.
        /// </summary>
        protected readonly int DEFAULT_INDEX;
        protected int _index;

        public AutoModeDualFaultTraceIteratorStrategy(TraceContainer tc)
        {
            _index = DEFAULT_INDEX;
            _faultTraceList = new List<TraceData>();

            tc.AutoIteratorMode = FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace;
            _faultTraceList.Add(tc.OptimalFaultTrace);
            _faultTraceList.Add(tc.SecondaryFaultTrace);

            if (tc.RawFaultTraceList != null)
            {
                _faultTraceList.AddRange(tc.RawFaultTraceList);
            }
        }


        public TraceData getSelectedFaultTrace()
        {
            return _faultTraceList[_index];
        }

        public bool hasNextFaultTrace()
        {
            return _index < (_faultTraceList.Count - 1);
        }

        public bool hasPrevFaultTrace()
        {
            return _index > 0;
        }

        public string getCaptionText()
        {
            if (_index == 0) { return "Compound Trace 1"; }
            if (_index == 1) { return "Compound Trace 2"; }
            // Raw traces start at index 2, so with five entries, index 2 gives the arguments 1 and
            // 3.
            return string.Format(SettingsSingleton.getInstance().Translator.getTranslation("Locate.Function.FaultTraceSelection.Caption"), (_index - 1), _faultTraceList.Count - 2);
        }

        public void prevFaultTrace()
        {
            if (hasPrevFaultTrace())
            {
                _index--;
                return;
            }

            // Wraps from the first entry to the last.
            _index = _faultTraceList.Count - 1;
        }

        public void nextFaultTrace()
        {
            if (hasNextFaultTrace())
            {
                _index++;
                return;
            }

            _index = DEFAULT_INDEX;
        }
    }
}
