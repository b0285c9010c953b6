using System;
using System.Collections.Generic;

namespace etray_core.Capture
{
    /// <summary>
    /// Browses the raw fault traces of a manual mode capture one by one, starting at the trace the
    /// index selector strategy picks.
    /// </summary>
    public class ManualModeFaultTraceIteratorStrategy : IFaultTraceIteratorStrategy
    {
        protected TraceContainer _tc;
        protected List<Util.TraceData> _faultTraceList;
        protected int _faultTraceIndex;

        /// <summary>
        /// Without raw traces, the container's fault trace is the only entry. A default index
        /// outside the list is clamped to the nearest end.
        /// </summary>
        public ManualModeFaultTraceIteratorStrategy(TraceContainer tc, IFaultTraceIndexSelectorStrategy faultTraceIndexSelectorStrategy)
        {
            _tc = tc;
            _faultTraceList = new List<Util.TraceData>();
            if (null != tc.RawFaultTraceList && tc.RawFaultTraceList.Count > 0)
            {
                _faultTraceList.AddRange(tc.RawFaultTraceList);
            }
            else
            {
                _faultTraceList.Add(tc.FaultTrace);
            }

            int index = faultTraceIndexSelectorStrategy.selectDefaultFaultTraceIndex();
            _faultTraceIndex = Math.Max(0, Math.Min(index, _faultTraceList.Count - 1));
        }

        public bool hasPrevFaultTrace()
        {
            return _faultTraceIndex > 0;
        }

        public bool hasNextFaultTrace()
        {
            return _faultTraceIndex < (_faultTraceList.Count - 1);
        }

        /// <summary>
        /// Wraps to the first trace after the last one.
        /// </summary>
        public void nextFaultTrace()
        {
            if (hasNextFaultTrace())
            {
                _faultTraceIndex++;
            }
            else
            {
                _faultTraceIndex = 0;
            }
        }

        /// <summary>
        /// Wraps to the last trace before the first one.
        /// </summary>
        public void prevFaultTrace()
        {
            if (hasPrevFaultTrace())
            {
                _faultTraceIndex--;
            }
            else
            {
                _faultTraceIndex = _faultTraceList.Count - 1;
            }
        }

        /// <summary>
        /// Raw traces are shown as 1 of N up to N of N.
        /// </summary>
        public string getCaptionText()
        {
            return String.Format(SettingsSingleton.getInstance().Translator.getTranslation(
                "Locate.Function.FaultTraceSelection.Caption"),
                _faultTraceIndex + 1, _faultTraceList.Count);
        }

        public Util.TraceData getSelectedFaultTrace()
        {
            return _faultTraceList[_faultTraceIndex];
        }
    }
}
