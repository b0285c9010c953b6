/*
 * Two ways coefficients may be calculated: Static or Dynamic.
 */
namespace etray_core.gui.screen
{
    public enum CoefficientCalculationMethod
    {
        Static,
        Dynamic
    }
}
