/*
 * Legacy boards never round up the range: the factor is 1 whatever sample counts are passed.
 */
namespace etray_core.Capture
{
    public class LegacyRangeRoundingStrategy : IRangeRoundingStrategy
    {
        public LegacyRangeRoundingStrategy()
        {
        }


        public int calculateRangeRoundingFactor(int requestedSamples, int quantizedSamples)
        {
            return 1;
        }

    }
}
