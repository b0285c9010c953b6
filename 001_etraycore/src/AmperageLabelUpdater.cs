namespace etray_core
{
    /// <summary>
    /// Tells which current the unit can drive at a selected voltage, as the text an AmperageLabel
    /// shows (e.g. "50mA").
    /// </summary>
    public interface AmperageLabelUpdater
    {
        string amperageCapabilityForVoltage(double voltage);
    }
}
