/*
 * Triggers for a mode switch; SwitchToDirectComplete comes first, so it is the default value, not
 * NoTrigger.
 */
namespace etray_core
{
    public enum ModeSwitchTrigger
    {
        SwitchToDirectComplete,
        SwitchToARMComplete,
        NoTrigger,
        StopRequested
    }
}
