/*
 * Builds an ordered list of fault traces with the container's optimal trace at index 0, followed
 * by any raw fault traces, and lets callers step through it in a cycle. Stepping next from the
 * last entry wraps to 0, and stepping back from 0 wraps to the last. The constructor also switches
 * the container's AutoIteratorMode to SingleCompoundTrace as a side effect. getSelectedFaultTrace
 * and getCaptionText both read the current index.
 */
using System;
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class AutoModeFaultTraceIteratorStrategy : IFaultTraceIteratorStrategy
    {
        protected TraceContainer _tc;
        protected List<Util.TraceData> _faultTraceList;
        protected int _faultTraceIndex;

        public AutoModeFaultTraceIteratorStrategy(TraceContainer tc)
        {
            _tc = tc;
            _tc.AutoIteratorMode = FaultTraceIteratorStrategyFactory.AutoIteratorMode.SingleCompoundTrace;
            _faultTraceList = new List<Util.TraceData>();
            // The optimal trace always sits at index 0, which is why getCaptionText gives index 0
            // the default caption.
            _faultTraceList.Add(tc.OptimalFaultTrace);
            if (null != tc.RawFaultTraceList)
            {
                for (int i = 0; i < tc.RawFaultTraceList.Count; i++)
                {
                    _faultTraceList.Add(tc.RawFaultTraceList[i]);
                }
            }
            _faultTraceIndex = 0;
        }

        public bool hasPrevFaultTrace()
        {
            return _faultTraceIndex > 0;
        }

        public bool hasNextFaultTrace()
        {
            // With no raw traces the list holds one entry, so this is false and both stepping
            // methods stay at 0.
            return _faultTraceIndex < (_faultTraceList.Count - 1);
        }

        public void nextFaultTrace()
        { 
            if(hasNextFaultTrace())
            {
                _faultTraceIndex++;
            }
            else
            {
                _faultTraceIndex = 0;
            }
        }

        public void prevFaultTrace()
        {
            if(hasPrevFaultTrace())
            {
                _faultTraceIndex--;
            }
            else
            {
                // Wraps backwards: from the optimal trace, prev selects the last raw trace.
                _faultTraceIndex = _faultTraceList.Count - 1;
            }
        }

        public string getCaptionText()
        {
            if (_faultTraceIndex == 0)
            {
                return SettingsSingleton.getInstance().Translator.getTranslation("Locate.Function.AutoModeDefaultTrace.Caption");
            }
            // Numbers the raw traces from 1; for example, an optimal trace plus 3 raw traces gives
            // index 2 the values 2 and 3.
            return String.Format(SettingsSingleton.getInstance().Translator.getTranslation(
                "Locate.Function.FaultTraceSelection.Caption"),
                _faultTraceIndex, (_faultTraceList.Count - 1));
        }

        public Util.TraceData getSelectedFaultTrace()
        {
            return _faultTraceList[_faultTraceIndex];
        }
    }
}
