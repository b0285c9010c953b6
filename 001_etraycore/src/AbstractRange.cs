/*
 * Describes a measuring range with a fixed maximum trace time and sampling frequency. The
 * constructor derives the minimum sample period and a default sample count from them. Subclasses
 * expose the current values and adjust them through requestTraceTimeUSec.
 */
using etray_core.Capture;

namespace etray_core {
	///<summary>This abstract Range has fixed maximum Parameters</summary>
	public abstract class AbstractRange {
		public readonly double MAX_SAMPLING_FREQUENCY_MHZ;
		public readonly double MIN_SAMPLE_PERIOD_USEC;
		public readonly double MAX_TRACE_TIME_USEC;
		protected int _samplesPerTrace;
		protected double _traceTimeUSec;
		protected int _pointsPerSample;
		public abstract int SamplesPerTrace { get; }
		public abstract double TraceTimeUSec { get; }
		public abstract int PointsPerSample { get; }
		public abstract void requestTraceTimeUSec(double traceTimeUSec);

		public abstract void accept(IRangeVisitor rv);
		public AbstractRange(double maxTraceTimeUSec, double maxSamplingFreqMHz) {
			MAX_TRACE_TIME_USEC = maxTraceTimeUSec;
			MAX_SAMPLING_FREQUENCY_MHZ = maxSamplingFreqMHz;
			MIN_SAMPLE_PERIOD_USEC = 1.0 / MAX_SAMPLING_FREQUENCY_MHZ;
			// With 100 µs at 50 MHz the period is 0.02 µs, giving 5000 samples; Convert.ToInt32
			// rounds to the nearest integer.
			_samplesPerTrace = System.Convert.ToInt32(MAX_TRACE_TIME_USEC / MIN_SAMPLE_PERIOD_USEC);
		}
	}
}
