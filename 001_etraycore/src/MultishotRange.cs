/*
 * A capture range that snaps a requested trace time to one of ten binned windows, each with its
 * own sample count and points per sample, starting at the longest window.
 */
using System.Collections.Generic;
using etray_core.Capture;

namespace etray_core
{
    public class MultishotRange : AbstractRange
    {
        /// <summary>
        /// The five lists are parallel by index: bin i covers times in (lower[i], upper[i]] and
        /// takes its time, samples and points from index i.
        /// </summary>
        protected readonly List<double> _traceTimeLowerBoundUSec = new List<double> { 0, 1.28, 2.56, 5.12, 10.24, 20.48, 40.96, 81.92, 163.84, 327.68 };
        protected readonly List<double> _traceTimeUpperBoundUSec = new List<double> { 1.28, 2.56, 5.12, 10.24, 20.48, 40.96, 81.92, 163.84, 327.68, 655.36 };
        protected readonly List<double> _traceTimeBinnedUSec = new List<double> { 1.28, 2.56, 5.12, 10.24, 20.48, 40.96, 81.92, 163.84, 327.68, 655.36 };
        /// <summary>
        /// Samples stop at 8192 from bin 6 on while points per sample double instead, so samples
        /// times points still doubles per bin, reaching 8192 × 8 = 65536.
        /// </summary>
        protected readonly List<int> _samplesPerTraceBinned = new List<int> { 128, 256, 512, 1024, 2048, 4096, 8192, 8192, 8192, 8192 };
        protected readonly List<int> _pointsPerSampleBinned = new List<int> { 1, 1, 1, 1, 1, 1, 1, 2, 4, 8 };


        public MultishotRange()
            : base(655.36, 100)
        {

            //trace time buckets

            _samplesPerTrace = _samplesPerTraceBinned[_samplesPerTraceBinned.Count - 1];
            _traceTimeUSec = _traceTimeBinnedUSec[_traceTimeBinnedUSec.Count - 1];
            _pointsPerSample = _pointsPerSampleBinned[_pointsPerSampleBinned.Count - 1];
        }

        public override double TraceTimeUSec { get { return _traceTimeUSec; } }

        public override int SamplesPerTrace { get { return _samplesPerTrace; } }
        public override int PointsPerSample { get { return _pointsPerSample; } }

        public override void accept(IRangeVisitor rangeVisitor)
        {
            rangeVisitor.visit(this);
        }

        public override void requestTraceTimeUSec(double uSec)
        {
            for (int i = 0; i < _traceTimeBinnedUSec.Count; i++)
            {
                // Example: 100 lies in (81.92, 163.84], so bin 7 gives 163.84, 8192 samples and 2
                // points; values at or below 0 or above 655.36 match no bin and change nothing.
                if (uSec > _traceTimeLowerBoundUSec[i] && uSec <= _traceTimeUpperBoundUSec[i])
                {
                    _samplesPerTrace = _samplesPerTraceBinned[i];
                    _traceTimeUSec = this._traceTimeBinnedUSec[i];
                    _pointsPerSample = this._pointsPerSampleBinned[i];
                    return;
                }
            }
        }
    }
}
