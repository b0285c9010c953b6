/*
 * Raises receivedTdrTrace with TDRTraceEventArgs to its subscribers.
 */
using System;

namespace etray_core
{
    public interface ITDREvents
    {
        event EventHandler<TDRTraceEventArgs> receivedTdrTrace;
    }
}
