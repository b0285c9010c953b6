using System;

namespace etray_core
{
    /// <summary>
    /// Time source on the system tick counter, in milliseconds since start-up. The sign bit is
    /// masked off, as elsewhere in the program, so the value stays positive after the counter
    /// wraps.
    /// </summary>
    public class EnvironmentTimeSource : TimeSource
    {
        public int getElapsedMilliseconds()
        {
            return Environment.TickCount & int.MaxValue;
        }
    }
}
