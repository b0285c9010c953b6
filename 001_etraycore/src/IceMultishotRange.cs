/*
 * A capture range fixed at one setting of 65536 samples over 655.36 microseconds with one point
 * per sample, dispatched to range visitors like the other ranges.
 */
using etray_core.Capture;

namespace etray_core
{
    public class IceMultishotRange : AbstractRange
    {
        public IceMultishotRange():base(655.36, 100)
        {
            _samplesPerTrace = 65536;
            _traceTimeUSec = 655.36;
            _pointsPerSample = 1;
        }

        public override double TraceTimeUSec { get { return _traceTimeUSec; } }

        public override int SamplesPerTrace { get { return _samplesPerTrace; } }
        public override int PointsPerSample { get { return _pointsPerSample; } }

        public override void accept(IRangeVisitor rangeVisitor)
        {
            rangeVisitor.visit(this);
        }

        /// <summary>
        /// Trace-time requests leave this fixed setting unchanged.
        /// </summary>
        public override void requestTraceTimeUSec(double uSec)
        {
        }
    }
}
