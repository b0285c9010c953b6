using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Decides in which order the pulse width and gain pairs of a full trace recording are
    /// captured.
    /// </summary>
    public interface IFullTraceStrategy
    {
        /// <summary>
        /// Hands out the next pulse width and gain indices to capture, given the trace captured
        /// with the previous pair (null before the first capture). Returns false when the
        /// recording is complete.
        /// </summary>
        bool nextPulseAndGain(TraceData previousTrace, out byte newPulsewidthIndex, out byte newGainIndex);

        /// <summary>
        /// Number of traces the strategy captures in any case, before any left-over pairs.
        /// </summary>
        int getNumberOfImportantTraces();

        byte NumberOfGains();

        byte NumberOfPulsewidths();
    }
}
