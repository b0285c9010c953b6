using System;

namespace etray_core.Capture
{
    public class ManualImperialV2DefaultStrategy : IDefaultViewPosStrategy
    {
        protected int _distanceInFeet = 0;

        public ManualImperialV2DefaultStrategy(int requestedDistanceInFeet)
        {
            _distanceInFeet = requestedDistanceInFeet;
        }

        /// <summary>
        /// v2 is the half propagation velocity in meters per microsecond, as the V/2 setting holds
        /// it whatever the display unit, so the distance is converted to meters first. V/2 already
        /// accounts for the round trip: 1000 ft is 304.8 m, which at 80 m/µs gives 3.81 µs.
        /// </summary>
        public double calculateDefaultViewPosViewTimeUSec(double v2)
        {
            double distanceInMeter = Util.FeetInMeter(Convert.ToDouble(_distanceInFeet));

            return distanceInMeter / v2;
        }
    }
}
