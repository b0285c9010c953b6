namespace etray_core
{
    /// <summary>
    /// Converts the HVPS monitor readings, in volts, into the output current in milliamps.
    /// </summary>
    public interface HVPSCurrentStrategy
    {
        double calculateMilliamps(double URef, double IMon, double maxCurrentOutput_mA);
    }
}
