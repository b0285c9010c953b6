namespace etray_core.Capture {
	/// <summary>
	/// Capture setup for legacy devices: the trace starts at index 0 and uses the longest trace
	/// time the range allows. All other capture options need no setup here.
	/// </summary>
	public class LegacyFullCaptureOptionVisitor : FullCaptureOptionVisitor {

		public LegacyFullCaptureOptionVisitor(FullCaptureOptionVisitorParams fcovParams)
			: base(fcovParams) {
		}

		public override void visit (FullCaptureOption fco) {

			// if we don't start at zero meters, we need to start at index
			// which has a reading of 0.0 meters.
			// if we can set a starting length to 0, then our starting index
			// will be 0
			this._start = 0;

      // legacy behavior is to request the maximum trace time
			this._range.requestTraceTimeUSec(this._range.MAX_TRACE_TIME_USEC);

			// Range visitor built with argument 1.
			this._rangeVisitor = new FullRangeVisitor(1);
		}
		public override void visit (SigTriggerCaptureOption stco) { }
		public override void visit (LiveUpdateCaptureOption luco) { }
		public override void visit (PreTriggerCaptureOption ptco) { }
		public override void visit (CalibrateCaptureOption cco) { }
		public override void visit (TriggerCaptureOption tco) { }
		public override void visit (ForceCaptureOption fco) { }
		public override void visit (TDRCaptureOption tco) { }
		public override void visit (ImmediateCaptureOption ico) { }
    public override void visit(BurnARMCaptureOption baco) { }
  }
}
