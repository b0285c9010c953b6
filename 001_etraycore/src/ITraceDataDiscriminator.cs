/*
 * Decides whether an incoming trace differs enough from the client trace.
 */
using static etray_core.Util;

namespace etray_core
{
    public interface ITraceDataDiscriminator
    {
        bool areTracesDifferentEnough(TraceData clientTraceData, TraceData incomingTraceData);
    }
}
