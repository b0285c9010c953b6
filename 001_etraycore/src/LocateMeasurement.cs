
/*
 * Pinpointing measurement that only passes its reference voltage to the base.
 */
namespace etray_core
{
    public class LocateMeasurement : PinpointingMeasurement
    {
        public LocateMeasurement(double URef) : base(URef)
        {
        }
    }
}
