/*
 * Maps a sample count to a pulsewidth step from 1 to 4. The thresholds 4000, 8000 and 16000
 * include their own value, so 7999 gives 2 and 8000 gives 3. Counts below 4000, negatives
 * included, give 1.
 */
namespace etray_core
{
    public class TORTEDORPulsewidthStrategy : IPulsewidthStrategy
    {
        public byte recommendPulsewidthForRange(int samples)
        {
            if (samples >= 16000)
            {
                return 4;
            }
            if (samples >= 8000)
            {
                return 3;
            }
            if (samples >= 4000)
            {
                return 2;
            }
            return 1;
        }
    }
}
