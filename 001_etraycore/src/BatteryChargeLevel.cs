namespace etray_core
{
    /// <summary>
    /// Battery charge in quarter steps, as the battery symbol shows it. Unknown is the default
    /// value: no reading yet, or a voltage below the lowest threshold.
    /// </summary>
    public enum BatteryChargeLevel
    {
        Unknown = 0,
        OneQuarter,
        Half,
        ThreeQuarters,
        Full
    }
}
