/*
 * Identity width scaling: expanding and contracting both return the width unchanged, so a round
 * trip is exact.
 */
namespace etray_core.Capture
{
    public class NormalScreenWidthScalingStrategy : IScreenWidthScalingStrategy
    {
        public double calculateExpandedWidth(double originalViewPosWidth)
        {
            return originalViewPosWidth;
        }

        public double calculateContractedWidth(double originalViewPosWidth)
        {
            return originalViewPosWidth;
        }
    }
}
