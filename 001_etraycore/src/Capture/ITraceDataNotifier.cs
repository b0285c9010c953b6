/*
 * Adds listener registration and an OnTraceDataUpdated hook to trace-list and hardware-signal
 * sources.
 */
namespace etray_core.Capture
{
    public interface ITraceDataNotifier : ITraceDataCollectionSource, IHardwareSignalSource
    {
        void OnTraceDataUpdated();

        void addTraceDataListener(ITraceDataListener tdl);

        void removeTraceDataListener(ITraceDataListener tdl);
    }
}
