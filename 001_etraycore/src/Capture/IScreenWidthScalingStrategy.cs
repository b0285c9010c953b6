/*
 * Strategy contract mapping an original view width to its expanded or contracted width.
 */
namespace etray_core.Capture
{
    public interface IScreenWidthScalingStrategy
    {
        double calculateExpandedWidth(double originalViewPosWidth);

        double calculateContractedWidth(double originalViewPosWidth);
    }
}
