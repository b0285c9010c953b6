/*
 * Picks the navigation icon layout from capture board type, display width and TDR mode. Only
 * MULTISHOT boards can get a manual layout: the large one at width 800, and the small one at width
 * 640 when the mode is Manual. Every other combination gets the auto mode layout, including
 * MULTISHOT at any other width.
 */
namespace etray_core.MeasuringMethods
{
    public class NavigationFactory
    {
        public static INavigationIconPosition createNavigationIconPosition(int displayWidth, Const.CaptureBoardType pulseboard, Settings.TDRMode tdrMode)
        {
            switch(pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return new ScreenAutoModeIconPositions();
                case Const.CaptureBoardType.MULTISHOT:
                    // Exact width match: a 1024 wide display does not count as large and ends up
                    // with the auto layout.
                    if (displayWidth == 800)
                    {
                        return new LargeScreenManualModeIconPositions();
                    }
                    else if (displayWidth == 640)
                    {
                        if (tdrMode == Settings.TDRMode.Manual)
                        {
                            return new SmallScreenManualModeIconPositions();
                        }
                        else
                        {
                            return new ScreenAutoModeIconPositions();
                        }
                    }
                    // MULTISHOT at a width other than 800 or 640 leaves the switch and falls
                    // through to the auto layout below.
                    break;
                default:
                    return new ScreenAutoModeIconPositions();
            }
            return new ScreenAutoModeIconPositions();
        }
    }
}
