namespace etray_core.Capture
{
    /// <summary>
    /// Standard range of the legacy boards: up to 80 µs at 100 MHz, which is the 8000-sample full
    /// trace that four 2000-sample TDR buffers assemble; otherwise as the extended range.
    /// </summary>
    public class LegacyStandardRange : LegacyExtendedRange
    {
        /// <summary>
        /// Starts on the full 80 µs, 8000 samples.
        /// </summary>
        public LegacyStandardRange() : base(80) { }

        public override void accept(IRangeVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
