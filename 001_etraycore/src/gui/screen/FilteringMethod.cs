/*
 * Filtering method choices, Forward or Bidirectional, as returned by IFilteringMethodSetting.
 */
namespace etray_core.gui.screen
{
    public enum FilteringMethod
    {
        Forward,
        Bidirectional
    }
}
