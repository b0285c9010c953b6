/*
 * Reports a fixed layout of two navigation icons left of centre and two right of it.
 */
namespace etray_core.MeasuringMethods
{
    public class SmallScreenManualModeIconPositions : INavigationIconPosition
    {
        public int getNumberOfIconsLeftOfCenter()
        {
            return 2;
        }

        public int getNumberOfIconsRightOfCenter()
        {
            return 2;
        }
    }
}
