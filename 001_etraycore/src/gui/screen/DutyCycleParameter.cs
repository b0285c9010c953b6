/*
 * Selects between the duty cycle's on-time and off-time, both in minutes.
 */
namespace etray_core.gui.screen
{
    public enum DutyCycleParameter
    {
        OnTimeMinutes,
        OffTimeMinutes
    }
}
