/*
 * Lists the calibration method values Classic and Oscilloscope, plus a Return entry.
 */
namespace etray_core.MeasuringMethods
{
    public enum CalibrationMethod
    {
        Classic,
        Oscilloscope,
        Return
    }
}
