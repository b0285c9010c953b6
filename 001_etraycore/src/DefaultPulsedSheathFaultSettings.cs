/*
 * Supplies fixed pulsed sheath fault timing of 1000 ms on and 2000 ms off.
 */
namespace etray_core
{
    public class DefaultPulsedSheathFaultSettings : PulsedSheathFaultSettings
	{
		public int getOnTimeMSec()
		{
			return 1000;
		}
		
		public int getOffTimeMSec()
		{
			return 2000;
		}
	}
}
