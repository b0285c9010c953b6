/*
 * Filter choices: LowPass or HighPass, plus a Return entry.
 */
namespace etray_core.gui.screen
{
    public enum FilterSelection
    {
        LowPass,
        HighPass,
        Return
    }
}
