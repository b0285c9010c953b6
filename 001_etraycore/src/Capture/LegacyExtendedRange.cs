/*
 * Models the legacy extended trace range: the length is stored as a sample count at one point per
 * sample, and the trace time is derived from that count.
 */
using System;

namespace etray_core.Capture
{
    public class LegacyExtendedRange : AbstractRange
    {
        /// <summary>
        /// Backend semantic default for Legacy ET units
        /// </summary>
        public LegacyExtendedRange() : this(320) { }

        protected LegacyExtendedRange(double maxTraceTimeUSec) : base(maxTraceTimeUSec, 100) {
            _pointsPerSample = 1;
        }

        public override double TraceTimeUSec
        {
            get
            {
                // The time is rebuilt from the stored count, so it reports the rounded length
                // actually used rather than the last requested value.
                _traceTimeUSec = _samplesPerTrace / MAX_SAMPLING_FREQUENCY_MHZ;
                return _traceTimeUSec;
            }
        }

        public override int SamplesPerTrace
        {
            get
            {
                return _samplesPerTrace;
            }
        }

        public override void requestTraceTimeUSec(double uSec)
        {
            // Requests outside 0 to MAX_TRACE_TIME_USEC are ignored silently, and the previous
            // sample count is kept.
            if (uSec >= 0 && uSec <= MAX_TRACE_TIME_USEC)
            {
                // Convert.ToInt32 rounds to the nearest whole sample, with exact halves going to
                // the even neighbour.
                _samplesPerTrace = Convert.ToInt32(uSec / MIN_SAMPLE_PERIOD_USEC);
            }
        }

        public override void accept(IRangeVisitor visitor)
        {
            visitor.visit(this);
        }

        public override int PointsPerSample
        {
            get
            {
                return _pointsPerSample;
            }
        }
    }
}
