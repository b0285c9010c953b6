namespace etray_core
{
    /// <summary>
    /// Saver for the single-shot boards, which keep no CSV copy of their traces: the trace file
    /// written by TraceContainerWriter is all they store.
    /// </summary>
    public class NullTraceContainerSaver : ITraceContainerSaver
    {
        public void save(ITraceContainer tcInterface, int traceID, string path)
        {
            // Deliberately writes nothing; see the class comment.
        }
    }
}
