/*
 * Plain data holders for calibration results and arguments and for full trace settings. Every
 * field is volatile, so a value written by one thread is read fresh by another.
 */
using System;
using static etray_core.Const;
using etray_analyze;

namespace etray_core
{
    public class CalibrationResult : Result
    {
        public volatile CableEnd CableEnd;
        public volatile int CableEndPos;
        public volatile int Range = 0;
        public volatile byte GainIndex = 0;
        public volatile int CableEndPeak = 0;
        public volatile int EndStartImpulse = 0;
    }

    public class Intermediate : Result
    {
        public volatile CableEnd CableEnd;
        public volatile int CableEndPos;
        public volatile int Range = 0;
        public volatile byte Gain = 0;
        public volatile int CableEndPeak = 0;
        public volatile int EndStartImpulse = 0;
        public volatile string info1st;
        public volatile string info2nd;
    }

    public class CalibrationArgs
    {
        public volatile int EndStartImpulse = 0;
    }

    public class FullTraceArgs
    {
        /// <summary>
        /// In FullTraceOvermodulationFirst, Mode decides whether gains, pulse widths, both or
        /// neither are swept. SINGLE uses Gain and PulsewidthIndex as given.
        /// </summary>
        public enum CaptureMode { SINGLE, FULL_GAIN, FULL_PULSE, FULL_GAIN_PULSE };

        public volatile byte Gain = 0;
        public volatile byte PulsewidthIndex = 0;
        public volatile bool FullGain = false;
        public volatile CaptureMode Mode = CaptureMode.SINGLE;
    }
}
