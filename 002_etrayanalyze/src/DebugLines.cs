/*
 * Pairs a drawing color with a series of data points to plot.
 */
using System.Drawing;

namespace etray_analyze
{
    public struct DebugLines
    {
        public Color drawingColor;
        public double[] dataPoints;
    }
}
