/*
 * Derives an integer range rounding factor from requested and quantized per-trace sample counts.
 */
namespace etray_core.Capture
{
    public interface IRangeRoundingStrategy
    {
        int calculateRangeRoundingFactor(int initiallyRequestedSamples, int quantizedSamplesPerTrace);
    }
}
