/*
 * Listener contract with a sender/EventArgs-shaped handler for trace-data update notifications.
 */
using etray_core.Capture;
using System;

namespace etray_core.Capture
{
    public interface ITraceDataListener
    {
        void HandleTraceDataUpdated(Object sender, EventArgs ea);
    }
}
