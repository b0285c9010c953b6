using System.Collections.Generic;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Interface to get tracecontainer's trace objects
    /// according to Law of Demeter
    /// </summary>
    public interface ITraceContainer
    {
        /// <summary>
        /// Each property hands out a trace directly, so callers never have to walk through the
        /// container's internals.
        /// </summary>
        TraceData PrimaryWellTrace { get; }
        TraceData FaultTrace { get; }
        List<TraceData> RawFaultTraceList { get; }
        TraceData OptimalFaultTrace { get; }
        TraceData SecondaryFaultTrace { get; }
    }
}
