namespace etray_core
{
    /// <summary>
    /// A TDR pulse width chosen by a step index from 0 to MaxIndex. Value is the width in
    /// nanoseconds and Code what the capture board is sent for it.
    /// </summary>
    public abstract class AbstractPulsewidth
    {
        /// <summary>
        /// The current step; subclasses read and write it directly.
        /// </summary>
        protected byte _index;

        private readonly byte _maxIndex;

        /// <summary>
        /// The default index is taken as given; it is not checked against maxIndex.
        /// </summary>
        protected AbstractPulsewidth(byte maxIndex, byte defaultIndex)
        {
            _maxIndex = maxIndex;
            _index = defaultIndex;
        }

        /// <summary>
        /// The highest valid index, so there are MaxIndex + 1 pulse widths.
        /// </summary>
        public byte MaxIndex
        {
            get { return _maxIndex; }
        }

        public abstract byte Index { get; set; }

        public abstract byte Code { get; }

        /// <summary>
        /// Pulse width in nanoseconds.
        /// </summary>
        public abstract int Value { get; }

        /// <summary>
        /// Number of selectable pulse widths.
        /// </summary>
        public abstract byte Count { get; }

        public abstract void increment();

        public abstract void decrement();

        public abstract bool hasNext();

        public abstract bool hasPrev();
    }
}
