/*
 * Draws anti-aliased lines onto a Graphics surface with Xiaolin Wu's line algorithm. drawLine
 * picks the axis along which the line changes most and orders the endpoints along it. It plots the
 * two end pixels, weighted by how far the endpoint falls inside them, then steps one pixel at a
 * time along that axis. At each step it splits the coverage between the two pixels that straddle
 * the exact line. All output goes through plot, and ipart, fpart and rfpart supply the integer and
 * fractional parts used as coverage.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace etray_core
{
    class Antialising
    {

        public static void plot(System.Drawing.Graphics g, System.Drawing.Color color, double x, double y, double c)
        {
            // Coverage is inverted, so coverage 1 scales the color to black and coverage 0 leaves
            // it unchanged; for example coverage 0.25 on a channel of 200 gives 150.
            c = 1 - c;
            // Fills a single 1x1 pixel at the truncated coordinates with an opaque color, so the
            // pixel is overwritten rather than blended with what is already there.
            g.FillRegion(new SolidBrush(Color.FromArgb((int)(color.R * c),(int)(color.G * c),(int)(color.B * c))), new Region(new Rectangle((int)x, (int)y, 1, 1)));
        }

        public static int ipart(double x)
        {
            // return int ( x)
            return (int)System.Math.Floor(x);
        }
        public static int round(double x)
        {
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4, and endpoint
            // pixels follow that rule.
            return (int)System.Math.Round(x);
        }
        /// <summary>
        /// Because Floor is used, fpart(-0.25) is 0.75, so the result stays in [0, 1) for negative
        /// coordinates too.
        /// </summary>
        public static double fpart(double x)
        {
            // return x - floor(x)
            return x - System.Math.Floor(x);
        }
        public static double rfpart(double x)
        {
            // return 1 - fpart(x)
            double fpartVal = fpart(x);
            return (1 - fpartVal);
        }

        public static void drawLine(System.Drawing.Graphics g, System.Drawing.Color c, double x1, double y1, double x2, double y2)
        {
            double dy = (y2 - y1);
            double dx = (x2 - x1);

            // When |dx| equals |dy|, the vertical branch below is taken.
            if ((Math.Abs(dx) > Math.Abs(dy)))
            {
                // line is horizontal-ish
                if (x2 < x1)
                {
                    double swap1 = x1;
                    x1 = x2;
                    x2 = swap1;
                    swap1 = y1;
                    y1 = y2;
                    y2 = swap1;
                }

                // dx cannot be zero here because |dx| exceeds |dy|, and the ratio keeps its sign
                // after the swap because dx and dy were taken before it and would both flip.
                double grad = dy / dx;

                double xend = round(x1);
                double yend = y1 + grad * (xend - x1);
                // xgap weights the first end pixel by how much of it the line covers; x1 = 0.3
                // gives rfpart(0.8) = 0.2.
                double xgap = rfpart(x1 + 0.5);
                double xpxl1 = xend;  //this will be used in the main loop
                double ypxl1 = ipart(yend);
                plot(g, c, xpxl1, ypxl1, rfpart(yend) * xgap);
                plot(g, c, xpxl1, ypxl1 + 1, fpart(yend) * xgap);
                double intery = yend + grad; // first y-intersection for the main loop

                //# handle second endpoint
                xend = round(x2);
                yend = y2 + grad * (xend - x2);
                xgap = fpart(x2 + 0.5);
                double xpxl2 = xend;  //this will be used in the main loop
                double ypxl2 = ipart(yend);
                plot(g, c, xpxl2, ypxl2, rfpart(yend) * xgap);
                plot(g, c, xpxl2, ypxl2 + 1, fpart(yend) * xgap);

                // Only columns strictly between the two end pixels are drawn here. intery is the
                // exact y at each column, so 2.3 plots row 2 with coverage 0.7 and row 3 with
                // coverage 0.3.
                for (double x = xpxl1 + 1; x <= (xpxl2 - 1); x++)
                {
                    plot(g, c, x, ipart(intery), rfpart(intery));
                    plot(g, c, x, ipart(intery) + 1, fpart(intery));
                    intery = intery + grad;
                }
            }
            else
            {
                if (y2 < y1)
                {
                    double swap1 = x1;
                    x1 = x2;
                    x2 = swap1;
                    swap1 = y1;
                    y1 = y2;
                    y2 = swap1;
                }
                // dy can only be zero here when dx is also zero, meaning both endpoints coincide;
                // the guard avoids dividing zero by zero.
                double grad = dy == 0 ? 0 : dx / dy;

                // This branch mirrors the horizontal branch with the roles of x and y exchanged.
                double yend = round(y1);
                double xend = x1 + grad * (yend - y1);
                double ygap = rfpart(y1 + 0.5);
                double ypxl1 = yend;  //this will be used in the main loop
                double xpxl1 = ipart(xend);
                plot(g, c, xpxl1, ypxl1, rfpart(xend) * ygap);
                plot(g, c, xpxl1 + 1, ypxl1, fpart(xend) * ygap);
                double interx = xend + grad; // first x-intersection for the main loop

                //# handle second endpoint
                yend = round(y2);
                xend = x2 + grad * (yend - y2);
                ygap = fpart(y2 + 0.5);
                double ypxl2 = yend;  //this will be used in the main loop
                double xpxl2 = ipart(xend);
                plot(g, c, xpxl2, ypxl2, rfpart(xend) * ygap);
                plot(g, c, xpxl2 + 1, ypxl2, fpart(xend) * ygap);

                for (double y = ypxl1 + 1; y <= (ypxl2 - 1); y++)
                {
                    plot(g, c, ipart(interx), y, rfpart(interx));
                    plot(g, c, ipart(interx) + 1, y, fpart(interx));
                    interx = interx + grad;
                }
            }
        }

    }
}
