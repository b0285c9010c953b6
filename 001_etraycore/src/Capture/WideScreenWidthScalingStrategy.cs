/*
 * Scales view widths by the display width relative to 640 pixels; at 1280 pixels the factor is 2,
 * so 100 expands to 200 and contracts back to 100.
 */
using System;

namespace etray_core.Capture
{
    public class WideScreenWidthScalingStrategy : IScreenWidthScalingStrategy
    { 
        protected double _expansionScalingFactor;

        public WideScreenWidthScalingStrategy(int displaySizeWidthInPixels)
        {
            // Converting first avoids integer division: 800 gives 1.25, not 1.
            _expansionScalingFactor = Convert.ToDouble(displaySizeWidthInPixels) / 640;
        }

        public double calculateExpandedWidth(double originalViewPosWidth)
        {
            return originalViewPosWidth * _expansionScalingFactor;
        }

        public double calculateContractedWidth(double originalViewPosWidth)
        {
            return originalViewPosWidth / _expansionScalingFactor;
        }
    }
}
