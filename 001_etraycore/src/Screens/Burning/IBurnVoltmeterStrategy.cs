namespace etray_core.Screens.Burning
{
    /// <summary>
    /// Builds the voltmeter of a burn test screen for the chosen reference voltage; a screen
    /// without a voltmeter returns null.
    /// </summary>
    public interface IBurnVoltmeterStrategy
    {
        VoltageMeter Create(double referenceVoltage);
    }
}
