/*
 * Base for a steppable capture setting. Subclasses keep the current position in _index, bounded by
 * MaxIndex, and override the stepping members, because the defaults here do nothing and report no
 * neighbour.
 */
namespace etray_core
{
    public abstract class AbstractCaptureParameter
    {
        public abstract byte Count { get; }
        public abstract byte Code { get; }
        
        public virtual byte Index
        {
            get;
            set;
        }

        protected byte _index;
        public readonly byte MaxIndex;

        public virtual void increment() { }
        public virtual void decrement() { }

        public virtual bool hasNext()
        {
            return false;
        }

        public virtual bool hasPrev()
        {
            return false;
        }

        /// <summary>
        /// Stores the bound and writes the default straight into _index, so it skips any range
        /// check in an overriding Index setter.
        /// </summary>
        public AbstractCaptureParameter(byte MaximumIndex, byte defaultIndex)
        {
            MaxIndex = MaximumIndex;
            _index = defaultIndex;
        }
    }        
}
