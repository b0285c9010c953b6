/*
 * Saves the traces reachable through an ITraceContainer to a path, under the given trace ID.
 */
using static etray_core.Util;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace etray_core
{
    public interface ITraceContainerSaver
    {
        void save(ITraceContainer tcInterface, int traceID, string path);
    }
}
