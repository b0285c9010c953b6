namespace etray_core.gui.screen
{
    /// <summary>
    /// Each Complete value reports that a switch has finished, which drives the next state change.
    /// </summary>
    public enum CapSwitchTrigger
    {
        NoTrigger,
        InitToSeriesComplete,
        SwitchToParallelComplete,
        SwitchToSeriesComplete,
        SwitchToBurnComplete,
        StopRequested   // The user executed a stop action
    }
}
