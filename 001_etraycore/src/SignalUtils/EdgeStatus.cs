namespace SignalUtils
{
    /// <summary>
    /// Result of the last EdgeDetector input: SteadyState when it equalled the previous value,
    /// EdgeDetected when it changed.
    /// </summary>
    public enum EdgeStatus
    {
        SteadyState,
        EdgeDetected
    }
}
