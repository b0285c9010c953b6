/*
 * Selects the lower or upper surge rate limit.
 */
namespace etray_core.gui.screen
{
    public enum SurgeRateLimitBoundary
    {
        MinSurgeRate,
        MaxSurgeRate
    }
}
