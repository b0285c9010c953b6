using System;

namespace etray_core
{
    /// <summary>
    /// Turns multishot blocks into event args, marking the block that completes a trace.
    /// </summary>
    public interface IMSBlockEventArgsSource
    {
        /// <summary>
        /// Raised each time new block args are ready; GetResult then returns them.
        /// </summary>
        event EventHandler BlockArgsAvailable;

        MultishotBlockEventArgs GetResult();
    }
}
