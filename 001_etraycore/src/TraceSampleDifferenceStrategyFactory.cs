/*
 * Maps a difference-strategy choice to its implementation. Unipolar needs no helpers, while
 * bipolar is built with a zeroed-trace converter and an offset calculator. Any other value returns
 * null.
 */
namespace etray_core
{
    public class TraceSampleDifferenceStrategyFactory
    {
        public static ITraceSampleDifferenceStrategy createTraceDifferenceStrategy(TraceDifferenceStrategy s)
        {
            switch (s)
            {
                case TraceDifferenceStrategy.Unipolar:
                    return new UnipolarDifferenceStrategy();
                case TraceDifferenceStrategy.Bipolar:
                    return new BipolarDifferenceStrategy(new ZeroedTraceDataConverter(), new BipolarOffsetCalculator());
            }

            return null;
        }
    }
}
