/*
 * Cutoff frequency choices: None, ADCOffset, Low, Medium, High and Enabled.
 */
namespace etray_core.gui.screen
{
    public enum FilterCutoffFrequency
    {
        None,
        ADCOffset,
        Low,
        Medium,
        High,
        Enabled
    }
}
