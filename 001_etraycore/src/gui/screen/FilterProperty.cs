/*
 * Filter properties, from CutoffFrequency to KValue, plus a Return entry.
 */
namespace etray_core.gui.screen
{
    public enum FilterProperty
    {
        CutoffFrequency,
        Attenuation,
        FilteringMethod,
        CoefficientCalculation,
        KValue,
        Return
    }
}
