/*
 * Argument and result holders for transformer search, gain search and full trace runs. All their
 * fields are volatile, so values written on one thread are seen on another.
 * FullTraceOvermodulationFirst sets FullTraceInfo.bestValuesCaptured when it leaves its search
 * phase.
 */
using System;
using System.Collections.Generic;
using etray_analyze;
using etray_core.Screens;
using static etray_core.Util;

namespace etray_core
{
    public class TransformerSearchArgs
    {
        public volatile int CableEnd = 0;
        public volatile int Range = 0;
        public volatile int EndStartImpulse = 0;
        public volatile int ZeroPoint = 0;
        public volatile int SearchSensibility = 0;
    }

    public class GainSearchArgs
    {
        public volatile int Start = 0;
        public volatile int Width = 0;
        public volatile bool TestLeadCalibrate = false;
    }

    public class TransformerSearchResult : Result
    {
        public volatile Transformer[] Transformers = null;
    }

    public class FullTraceInfo
    {
        public volatile bool bestValuesCaptured = false;
        public volatile int currentTraceNumber;
        public volatile int totalNumberOfTraces;
        public volatile int numberOfImportantTraces;
    }

    public class FullTraceResult : Result
    {
        public volatile TraceData TraceData = null;
    }

    public class GainResult : Result
    {
        public volatile int GainIndex = 0;
    }

    /// <summary>
    /// Orders transformers by ascending position when passed to a sort.
    /// </summary>
    class TransformerSorter : IComparer<Transformer>
    {
        public int Compare(Transformer x, Transformer y)
        {
            return x.position.CompareTo(y.position);
        }
    }
}
