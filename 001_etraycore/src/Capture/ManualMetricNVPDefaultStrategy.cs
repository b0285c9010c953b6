/*
 * Converts the fixed distance in metres to a view time in microseconds by dividing by half of c
 * times nvp. With nvp 0.5, this gives four times the distance over c.
 */
namespace etray_core.Capture
{
    public class ManualMetricNVPDefaultStrategy : IDefaultViewPosStrategy
    {
        protected int _distanceInMeters;

        public ManualMetricNVPDefaultStrategy(int requetsedDistanceInMeters)
        {
            _distanceInMeters = requetsedDistanceInMeters;
        }

        public double calculateDefaultViewPosViewTimeUSec(double nvp)
        {
            return _distanceInMeters / (Const.SPEED_OF_LIGHT_METERS_PER_USEC * (nvp / 2.0));
        }
    }
}
