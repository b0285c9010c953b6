/*
 * The BurnARM screen gets a no-op HV release strategy; every other screen gets the ARM release
 * strategy on the same connector.
 */
using static etray_core.Util;

namespace etray_core
{
    public class HVReleaseStrategyFactory
    {
	    public static IHVReleaseStrategy createHVReleaseStrategy(ScreenKey sk, BackendConnector connector)
	    {
		    if (sk == ScreenKey.BurnARMScreen)
		    {
                return new NoOpHVReleaseStrategy(connector);
		    }

            return new ARMHVReleaseStrategy(connector);
	    }
    }
}
