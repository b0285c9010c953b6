/*
 * Answers the fault trace index selector with the fixed multishot default index from Const.
 */
namespace etray_core
{
    public class DefaultFaultTraceIndexSelectorStrategy : IFaultTraceIndexSelectorStrategy
    {
        public int selectDefaultFaultTraceIndex()
        {
            return Const.MULTISHOT_DEFAULT_FAULT_TRACE_INDEX;
        }
    }
}
