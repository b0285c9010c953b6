namespace etray_core
{
    /// <summary>
    /// Lowest voltage, in kilovolts, that may be selected for burning.
    /// </summary>
    public interface BurnVoltageStrategy
    {
        double getMinimumBurnVoltageKV();
    }
}
