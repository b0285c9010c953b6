/*
 * Returns a new AutomaticDefaultViewPosStrategy on every call and ignores the measuring unit and
 * rate factor.
 */
using static etray_core.Settings;

namespace etray_core.Capture
{
    public class AutomaticDefaultViewPosFactory : IDefaultViewPosFactory
    {
        public IDefaultViewPosStrategy createDefaultViewPosStrategy(MeasuringUnit measuringUnit, RateFactor rateFactor)
        {
            return new AutomaticDefaultViewPosStrategy();
        }
    }
}
