namespace etray_core
{
    /// <summary>
    /// A receiver gain setting chosen by a step index from 0 to MaxIndex. Subclasses decide how
    /// the index maps to the code sent to the capture board and to the figure shown to the user.
    /// </summary>
    public abstract class AbstractGain
    {
        /// <summary>
        /// The current step; subclasses read and write it directly.
        /// </summary>
        protected byte _index;

        private readonly byte _maxIndex;

        /// <summary>
        /// The default index is taken as given; it is not checked against maxIndex.
        /// </summary>
        protected AbstractGain(byte maxIndex, byte defaultIndex)
        {
            _maxIndex = maxIndex;
            _index = defaultIndex;
        }

        /// <summary>
        /// The highest valid index, so the gain has MaxIndex + 1 steps.
        /// </summary>
        public byte MaxIndex
        {
            get { return _maxIndex; }
        }

        public abstract byte Index { get; set; }

        /// <summary>
        /// The value sent to the capture board for the current index.
        /// </summary>
        public abstract byte Code { get; }

        public abstract byte Value { get; }

        /// <summary>
        /// Number of selectable steps.
        /// </summary>
        public abstract byte Count { get; }

        public abstract void increment();

        public abstract void decrement();

        public abstract bool hasNext();

        public abstract bool hasPrev();
    }
}
