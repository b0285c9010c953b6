/*
 * Reports a fixed layout of three navigation icons left of centre and three right of it.
 */
namespace etray_core.MeasuringMethods
{
    public class ScreenAutoModeIconPositions : INavigationIconPosition
    {
        public int getNumberOfIconsLeftOfCenter()
        {
            return 3;
        }

        public int getNumberOfIconsRightOfCenter()
        {
            return 3;
        }
    }
}
