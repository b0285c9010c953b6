/*
 * Gives a fixed icon layout of three icons on each side.
 */
namespace etray_core.MeasuringMethods
{
	public class LargeScreenManualModeIconPositions : INavigationIconPosition
	{
		public int getNumberOfIconsLeftOfCenter ()
		{
			return 3;
		}
		public int getNumberOfIconsRightOfCenter ()
		{
			return 3;
		}
	}
}
