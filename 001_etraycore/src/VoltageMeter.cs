/*
 * Draws an analog kV gauge with an animated red pointer inside a PictureBox. Callers set MaxKv
 * first, which fixes the full scale of the dial. They then set VoltageValue or VoltageValueForce,
 * which convert the voltage to a percent of that scale. VoltageValue animates: the jump is stored
 * in offset, and a 50 ms timer repeatedly calls update, which shrinks the offset and repaints
 * until the pointer settles. OnPaint composes cached bitmap layers and draws the pointer at the
 * angle for the percent currently shown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core
{
    public class VoltageMeter : PictureBox
    {
        /// <summary>
        /// Paint layers: backgroundBmp holds the scale ticks and is built once, bTmp1 adds the kV
        /// labels and limit marker and is rebuilt when relable is set, and bTmp2 receives bTmp1
        /// plus the pointer on every paint before it is copied to the screen.
        /// </summary>
        Bitmap backgroundBmp, bTmp1, bTmp2;
        Point[] pointerPoints;
        SolidBrush brush = new SolidBrush(Color.Black);
        private Timer timer;
        /// <summary>
        /// Percent still to travel; the pointer is drawn at value minus offset, so a nonzero offset
        /// leaves it short of its target.
        /// </summary>
        private double offset = 0;
        private bool relable = true;
        /// <summary>
        /// Full scale of the dial in kV, taken from valueBand; it stays 0 until MaxKv is set, and
        /// both voltage setters divide by it.
        /// </summary>
        private double maxKv = 0;
        /// <summary>
        /// Allowed full-scale values in kV, in ascending order; MaxKv rounds a request up to the
        /// first entry that is at least as large.
        /// </summary>
        private int[] valueBand = {1,2,3,4,5,8,10,12,13,16,20,25,30,50,100};
        private double voltageValue = 0;
        /// <summary>
        /// The requested maximum as given; when it lies below maxKv, it is marked in red on the
        /// scale.
        /// </summary>
        private double selectedMaxKv = 30;
        protected VoltageMeterPointerStrategy _vmPointerStrategy;

        public VoltageMeter() {
            timer = new Timer();
            timer.Interval = 50;
            // While the animation runs, each 50 ms tick performs one decay step; while the control
            // is hidden the tick does nothing, so the offset is held until the control is visible
            // again.
            timer.Tick += delegate(object sender, EventArgs ea)
            {
                if(this.Visible)
                    update();
            };
            // The strategy supplies the radius, the half angle and the pointer divisors for the
            // current display size.
            _vmPointerStrategy = VoltageMeterFactory.createPointerStrategy(SettingsSingleton.getInstance().DisplaySize);
        }

        public double MaxKv
        {
            get 
            {
                return selectedMaxKv;
            }
            set
            {
                // Picks the first band value at or above the request: 7 walks 1, 2, 3, 4, 5, 8 and
                // stops at 8. A request above 100 finishes the loop without breaking and leaves
                // maxKv at 100.
                foreach (int vvalue in valueBand)
                {
                    maxKv = vvalue;
                    if (maxKv >= value)
                    {
                        break;
                    }
                }
                selectedMaxKv = value;
                // Forces the next paint to redraw the labels for the new scale.
                relable = true;
            }
        }
        /// <summary>
        /// Moves the pointer straight to the new value with no animation, because ValueForce clears
        /// the offset.
        /// </summary>
        public double VoltageValueForce
        {
            get 
            {
                return voltageValue;
            }
            set
            {
                voltageValue = value;
                ValueForce = (voltageValue / maxKv * 100d);
                update();
            }
        }

        public double VoltageValue
        {
            get 
            {
                return voltageValue;
            }
            set
            {
                voltageValue = value;
                // Converts the voltage to a percent of full scale; 4 kV on an 8 kV dial gives 50.
                Value = (voltageValue / maxKv * 100d);
                update();
            }
        }

        private double Value
        {
            get { return value; }
            set
            {
                // Adds the jump to the offset so the pointer starts from where it was drawn. Going
                // from 20 to 50 adds 30, the update below cuts that to 24.75, and VoltageValue's
                // own update call cuts it again to about 20.4.
                offset += (float)value - (float)this.value;
                this.value = value;
                timer.Enabled = true;
                update();
            }
        }

        private double ValueForce
        {
            get { return value; }
            set
            {
                offset = 0;
                this.value = value;
                timer.Enabled = true;
                update();
            }
        }

        /// <summary>
        /// Pointer target in percent of maxKv; 0 is the left end of the scale and 100 the right
        /// end, and values are not clamped.
        /// </summary>
        private double value = 0;

        public double MaxVoltage
        {
            get
            {
                return maxKv;
            }
        }

        /// <summary>
        /// Left empty so no default background is painted; OnPaint covers the whole control from
        /// the composed bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            float radius = 1700;
            double xCenter = Size.Width / 2;
            double yCenter = 1204;
            float halfAngle = 2.3f;
            // The literal radius and half angle above are replaced at once by the strategy values.
            halfAngle = _vmPointerStrategy.halfAngleDegrees;
            radius = _vmPointerStrategy.radius;
            double Pi = Math.PI;


            // The background is loaded once, using the 7-inch resource when the display is 800
            // pixels wide.
            if (backgroundBmp == null)
            {
                // lade background hintergrund
                if (SettingsSingleton.getInstance().DisplaySize.Width == 800)
                    backgroundBmp = ResourceManager.VoltageMeter7Inch;
                else
                    backgroundBmp = ResourceManager.VoltageMeter;

                Graphics bTmp = Graphics.FromImage(backgroundBmp);
                // If the resource does not match the control size, a white bitmap of the control's
                // size is built with freshly drawn ticks.
                if (backgroundBmp.Size.Width != this.Size.Width || backgroundBmp.Size.Height != this.Size.Height)
                {
                    backgroundBmp = new Bitmap(this.Size.Width, this.Size.Height);

                    bTmp = Graphics.FromImage(backgroundBmp);
                    bTmp.FillRectangle(new SolidBrush(Color.White), new Rectangle(0, 0, this.Size.Width, this.Size.Height));

                    int teiler = 0;
                    // Ticks run from -2.3 to 2.3 in steps of 0.23, and every fifth tick (teiler 0,
                    // 5, 10, ...) is longer (0.04 instead of 0.02) and has darker gray edges.
                    for (double i = -2.3; i <= 2.3; i += 2.3 / 10d)
                    {
                        float height = teiler % 5 == 0 ? 4 / 100f : 2 / 100f;
                        // Angles are scaled by 6 to get degrees, so ±2.3 is ±13.8 degrees around a
                        // center 1204 pixels down, which keeps only a shallow arc inside the
                        // control.
                        int x1 = (int)(xCenter + (float)(radius / 1.5f * Math.Sin(((i) * 6) * Pi / 180)));
                        int y1 = (int)(yCenter - (float)(radius / 1.5f * Math.Cos(((i) * 6) * Pi / 180)));
                        int x2 = (int)(xCenter + (float)(radius / (1.5f - height) * Math.Sin(((i) * 6) * Pi / 180)));
                        int y2 = (int)(yCenter - (float)(radius / (1.5f - height) * Math.Cos(((i) * 6) * Pi / 180)));
                        // Id Nr. 24190 / 24191
                        Antialising.drawLine(bTmp, teiler % 5 == 0 ? Color.FromArgb(0xc8, 0xc8, 0xc8) : Color.FromArgb(0xfd, 0xfd, 0xfd), x1 - 1, y1, x2 - 1, y2);
                        // Light gray anti-aliased lines one pixel left and right of each black
                        // tick soften its edges.
                        Antialising.drawLine(bTmp, teiler % 5 == 0 ? Color.FromArgb(0xc8, 0xc8, 0xc8) : Color.FromArgb(0xfd, 0xfd, 0xfd), x1 + 1, y1, x2 + 1, y2);
                        // Id Nr. 24190 / 24191
                        bTmp.DrawLine(new System.Drawing.Pen(Color.Black), x1, y1, x2, y2);
                        teiler++;
                    }

                    // Writes the generated background to the resource path as a BMP.
                    backgroundBmp.Save(SettingsSingleton.getInstance().ResourcePath + ResourceManager.IMG_VOLTAGE_METER, System.Drawing.Imaging.ImageFormat.Bmp);
                }
            }

            // The label layer is rebuilt on the first paint and after every MaxKv change.
            if (bTmp1 == null || relable)
            {
                // betriebsschanzeige - ermittle randbereiche und schreibe skala mit angaben dazu
                relable = false;
                bTmp1 = new Bitmap(this.Size.Width, this.Size.Height);
                Graphics bTmp = Graphics.FromImage(bTmp1);
                bTmp.DrawImage(backgroundBmp, 0, 0);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                bTmp.DrawString("0kV", SettingsSingleton.getInstance().getSmallFont, brush, 20, 110, format);

                format.Alignment = StringAlignment.Center;
                // The middle label shows half the full scale with default number formatting, so 5
                // kV gives 2.5kV.
                bTmp.DrawString((maxKv % maxKv > 0) ? String.Format("{0:0.0}", maxKv / 2) + "kV" : String.Format("{0}", maxKv / 2) + "kV", SettingsSingleton.getInstance().getSmallFont, brush, Size.Width / 2, 80, format);

                format.Alignment = StringAlignment.Far;
                bTmp.DrawString(String.Format("{0}", maxKv) + "kV", SettingsSingleton.getInstance().getSmallFont, brush, Size.Width - 20, 110, format);

                // Marks the requested maximum when it was rounded up. With 7 of 8 kV and a half
                // angle of 2.3, lastOffset is -2.3 + 0.875 * 4.6 = 1.725, which is 10.35 degrees
                // right of center.
                if (selectedMaxKv < maxKv)
                {
                    double lastOffset = ((-1 * halfAngle) + (selectedMaxKv / maxKv * 100d / 100d) * (2 * halfAngle));
                    int x = (int)(xCenter + (float)(radius / 1.48f * Math.Sin((lastOffset) * 6 * Pi / 180)));
                    int y = (int)(yCenter - (float)(radius / 1.48f * Math.Cos((lastOffset) * 6 * Pi / 180)));
                    int x2 = (int)(xCenter + (float)(radius / 1.45f * Math.Sin((lastOffset - 0.08f) * 6 * Pi / 180)));
                    int y2 = (int)(yCenter - (float)(radius / 1.45f * Math.Cos((lastOffset - 0.08f) * 6 * Pi / 180)));
                    int x3 = (int)(xCenter + (float)(radius / 1.45f * Math.Sin((lastOffset + 0.08f) * 6 * Pi / 180)));
                    int y3 = (int)(yCenter - (float)(radius / 1.45f * Math.Cos((lastOffset + 0.08f) * 6 * Pi / 180)));
                    int x4 = (int)(xCenter + (float)(radius / 1.44f * Math.Sin((lastOffset) * 6 * Pi / 180)));
                    double y4 = yCenter - (float)(radius / 1.44f * Math.Cos((lastOffset) * 6 * Pi / 180));

                    // A four-point kite: tip, one side corner, outer point, other side corner; a
                    // smaller divisor places a point farther from the center.
                    pointerPoints = new Point[] { new Point(x, y), new Point(x2, y2), new Point(x4, (int)y4), new Point(x3, y3) };
                    bTmp.FillPolygon(new SolidBrush(Color.Red), pointerPoints);

                    format.Alignment = StringAlignment.Center;
                    bTmp.DrawString(String.Format("{0:0.0}", selectedMaxKv) + "kV", SettingsSingleton.getInstance().getSmallFont, new SolidBrush(Color.Red), x4, (int)(y4 - SettingsSingleton.getInstance().getSmallFont.Size - 10 * SettingsSingleton.getInstance().GraphicScale.Height), format);

                }

            }

            if (bTmp2 == null)
                bTmp2 = new Bitmap(this.Size.Width, this.Size.Height);

            Graphics g = Graphics.FromImage(bTmp2);
            g.DrawImage(bTmp1, 0, 0);

            // Maps the displayed percent onto -halfAngle to +halfAngle, so 0 is the left end, 50
            // is straight up and 100 is the right end.
            double offs = (-1 * halfAngle) + ((float)value - offset) / 100d * (2 * halfAngle);
            int xx = (int)(xCenter + (float)(radius / _vmPointerStrategy.divisorOne * Math.Sin((offs) * 6 * Pi / 180)));
            int yy = (int)(yCenter - (float)(radius / _vmPointerStrategy.divisorOne * Math.Cos((offs) * 6 * Pi / 180)));
            int x5 = (int)(xCenter + (float)(radius / _vmPointerStrategy.divisorTwo * Math.Sin((offs - 0.08f) * 6 * Pi / 180)));
            int y5 = (int)(yCenter - (float)(radius / _vmPointerStrategy.divisorTwo * Math.Cos((offs - 0.08f) * 6 * Pi / 180)));
            int x6 = (int)(xCenter + (float)(radius / _vmPointerStrategy.divisorThree * Math.Sin((offs + 0.08f) * 6 * Pi / 180)));
            int y6 = (int)(yCenter - (float)(radius / _vmPointerStrategy.divisorThree * Math.Cos((offs + 0.08f) * 6 * Pi / 180)));
            int x7 = (int)(xCenter + (float)(radius / _vmPointerStrategy.divisorFour * Math.Sin((offs) * 6 * Pi / 180)));
            int y7 = (int)(yCenter - (float)(radius / _vmPointerStrategy.divisorFour * Math.Cos((offs) * 6 * Pi / 180)));

            pointerPoints = new Point[] { new Point(xx, yy), new Point(x5, y5), new Point(x7, y7), new Point(x6, y6) };
            using (SolidBrush pointerBrush = new SolidBrush(Color.Red))
                g.FillPolygon(pointerBrush, pointerPoints);
            g.Dispose();

            // The finished frame is copied to the screen in one call.
            g = e.Graphics;
            g.DrawImage(bTmp2, 0, 0);

        }

        private void update()
        {
            // Each update step keeps 82.5% of the remaining offset, so an offset of 30 falls below
            // 0.1 after about 30 steps; then it is zeroed and the timer stops.
            offset *= 0.825f;
            if (Math.Abs(offset) < 0.1)
            {
                offset = 0;
                timer.Enabled = false;
                // Runs a full collection once the animation stops, because rebuilding the gauge
                // layers allocates Graphics objects and brushes without disposing them.
                GC.Collect();
            }
            // Refresh repaints immediately, so every update step is drawn.
            Refresh();
        }

        protected override void Dispose(bool all)
        {
            // Stops the timer first so no tick can call update on a disposed control.
            timer.Enabled = false;
            timer.Dispose();

            backgroundBmp = null;
            bTmp1 = null;
            bTmp2 = null;
            pointerPoints = null;
            base.Dispose(all);

        }

    }
}
