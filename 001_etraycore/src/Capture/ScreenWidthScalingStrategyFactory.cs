/*
 * Chooses a scaling strategy from the display width. Exactly 640 pixels uses the normal strategy,
 * and wider displays get a wide-screen strategy built with their width. Narrower or negative
 * widths return null.
 */
namespace etray_core.Capture
{
    public class ScreenWidthScalingStrategyFactory
    {
        public static IScreenWidthScalingStrategy createScreenWidthScalingStrategy(int displayWidthInPixels)
        {
            if (640 == displayWidthInPixels)
            {
                return new NormalScreenWidthScalingStrategy();
            }
            else if (640 < displayWidthInPixels)
            {
                return new WideScreenWidthScalingStrategy(displayWidthInPixels);
            }

            return null;
        }
    }
}
