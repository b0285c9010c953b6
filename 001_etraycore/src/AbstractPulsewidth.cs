namespace etray_core
{
    /// <summary>
    /// A TDR pulse width chosen by a step index from 0 to MaxIndex. Value is the width in
    /// nanoseconds and Code what the capture board is sent for it.
    /// </summary>
    public abstract class AbstractPulsewidth : AbstractCaptureParameter
    {
        protected AbstractPulsewidth(byte maxIndex, byte defaultIndex) : base(maxIndex, defaultIndex)
        {
        }

        /// <summary>
        /// Pulse width in nanoseconds.
        /// </summary>
        public abstract int Value { get; }
    }
}
