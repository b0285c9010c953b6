/*
 * Scales maxJoules by (measuredKV / maxThumpVoltageKV) squared, so half the voltage gives a
 * quarter of the joules.
 */
namespace etray_core
{
	public class JouleCalculator
	{
		public double calculateJoules(short maxJoules, double measuredKV, double maxThumpVoltageKV)
		{
			return maxJoules * (measuredKV * measuredKV / (maxThumpVoltageKV * maxThumpVoltageKV));
		}
	}
}
