/*
 * A factory picks a default view position strategy from the measuring unit and the rate factor
 * settings. The strategy then turns a cable rate factor into a view time in microseconds.
 */
namespace etray_core.Capture
{
    public interface IDefaultViewPosFactory
    {
        IDefaultViewPosStrategy createDefaultViewPosStrategy(Settings.MeasuringUnit measuringUnit, Settings.RateFactor rateFactor);
    }

    public interface IDefaultViewPosStrategy
    {
        double calculateDefaultViewPosViewTimeUSec(double cableRateFactor);
    }
}
