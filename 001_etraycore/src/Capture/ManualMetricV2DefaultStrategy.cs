namespace etray_core.Capture
{
    public class ManualMetricV2DefaultStrategy : IDefaultViewPosStrategy
    {
        protected int _distanceInMeters;

        public ManualMetricV2DefaultStrategy(int requestedDistanceInMeters)
        {
            _distanceInMeters = requestedDistanceInMeters;
        }

        /// <summary>
        /// v2 is the half propagation velocity in meters per microsecond, so the distance divided
        /// by it is the round-trip time: 800 m at 80 m/µs gives 10 µs.
        /// </summary>
        public double calculateDefaultViewPosViewTimeUSec(double v2)
        {
            return _distanceInMeters / v2;
        }
    }
}
