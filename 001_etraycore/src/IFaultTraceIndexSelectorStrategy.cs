namespace etray_core
{
    /// <summary>
    /// Chooses which raw fault trace of a multishot series is shown first.
    /// </summary>
    public interface IFaultTraceIndexSelectorStrategy
    {
        /// <summary>
        /// Returns an index into the raw fault trace list.
        /// </summary>
        int selectDefaultFaultTraceIndex();
    }
}
