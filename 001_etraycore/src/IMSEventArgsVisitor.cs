namespace etray_core
{
    /// <summary>
    /// One visit overload per multishot event args type, so a receiver handles the trace info,
    /// ordinary blocks and the last block of a trace separately.
    /// </summary>
    public interface IMSEventArgsVisitor
    {
        void visit(MultishotTraceInfoEventArgs mstiea);

        void visit(MultishotBlockEventArgs msbea);

        void visit(MultishotLastBlockEventArgs mslbea);
    }
}
