/*
 * Reports how many navigation icons sit left and right of center.
 */
namespace etray_core.MeasuringMethods
{
    public interface INavigationIconPosition
    {
        int getNumberOfIconsLeftOfCenter();

        int getNumberOfIconsRightOfCenter();
    }
}
