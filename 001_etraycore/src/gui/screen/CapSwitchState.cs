/*
 * Cap switch states: None, Burn, series and parallel variants, and Stopped.
 */
namespace etray_core.gui.screen
{
    public enum CapSwitchState
    {
        None,
        Burn,
        ParCounterClockwise,
        Series,
        ParClockwise, 
        Parallel,
        Stopped
    }
}
