namespace etray_core
{
    /// <summary>
    /// Client of HipotChargingSimulator: receives each simulated charge value as it rises.
    /// </summary>
    public interface IHipotChargingSimulator
    {
        void updateChargedValue(double value);
    }
}
