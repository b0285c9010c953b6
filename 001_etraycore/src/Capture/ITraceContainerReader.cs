/*
 * Contract for loading a TraceContainer from a CSV file given its name.
 */
using System;

namespace etray_core.Capture
{
    public interface ITraceContainerReader
    {
        TraceContainer readFromCSV(String filename);
    }
}
