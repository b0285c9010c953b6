/*
 * Turns a fixed distance in feet into the view time in microseconds for the default view position,
 * for the given NVP.
 */
using System;

namespace etray_core.Capture
{
    public class ManualImperialNVPDefaultStrategy : IDefaultViewPosStrategy
    {
        protected int _distanceInFeet = 0;

        public ManualImperialNVPDefaultStrategy(int requestedDistanceInFeet)
        {
            _distanceInFeet = requestedDistanceInFeet;
        }

        public double calculateDefaultViewPosViewTimeUSec(double nvp)
        {
            double distanceInMeter = Util.FeetInMeter(Convert.ToDouble(_distanceInFeet));

            // Dividing by c·nvp/2 equals 2·d/(c·nvp), the time for the pulse to go out and back at
            // nvp times the speed of light.
            return distanceInMeter / (Const.SPEED_OF_LIGHT_METERS_PER_USEC * (nvp / 2.0));
        }
    }
}
