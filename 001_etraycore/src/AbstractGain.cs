namespace etray_core
{
    /// <summary>
    /// A receiver gain setting chosen by a step index from 0 to MaxIndex. Subclasses decide how
    /// the index maps to the code sent to the capture board and to the figure shown to the user.
    /// </summary>
    public abstract class AbstractGain : AbstractCaptureParameter
    {
        /// <summary>
        /// The default index is taken as given; it is not checked against maxIndex.
        /// </summary>
        protected AbstractGain(byte maxIndex, byte defaultIndex) : base(maxIndex, defaultIndex)
        {
        }

        public abstract byte Value { get; }
    }
}
