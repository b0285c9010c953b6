/*
 * Draws a horizontal progress display into a cached bitmap. The layers are rounded end caps cut
 * from the two halves of a ring image, then a fixed 80 px grey block whose left edge sits at Width
 * * Value / MaxValue, then grey ring pieces wherever that block overlaps a cap. Thin bands run
 * along the top and bottom edges between the caps, and the label text goes over everything.
 * Setting Value, MaxValue or MinValue triggers a repaint. AnimatedProgressBar drives Value from a
 * 500 ms timer so that the block sweeps from left to right over and over.
 */
using System.Windows.Forms;
using System.Drawing;
using static etray_core.Const;
using Color = System.Drawing.Color;

namespace etray_core
{
	public class ProgressBar : TextLabel
	{
        private double maxValue = 100.0;
        private double value;
        private double minValue;

        /// <summary>
        /// The drawing cuts both rings as 96 px high images made of two 48 px halves, each
        /// stretched vertically to the control's height.
        /// </summary>
        protected Bitmap bmpTemplate = ResourceManager.Ring;
        protected Bitmap bmpTemplateGrey = ResourceManager.RingGrey;
        protected System.Drawing.SolidBrush barBrush = new System.Drawing.SolidBrush(Color.FromArgb(192, 192, 192));
        private Bitmap tmpB;
        private Graphics gTmpB;

		public ProgressBar()
		{
		}

        public double Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                Invalidate();
            }
        }

        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                Invalidate();
            }
        }

        public double MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Left empty because OnPaint covers the whole area with the cached bitmap.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            //Create an Image object and draw the string on it.
            if (tmpB == null || tmpB.Width != this.Size.Width || tmpB.Height != this.Size.Height)
            {
                // The buffer and its Graphics are created at the control's current size and
                // reused on every later paint until the size changes.
                if (gTmpB != null) gTmpB.Dispose();
                if (tmpB != null) tmpB.Dispose();
                tmpB = new Bitmap(this.Size.Width, this.Size.Height);
                gTmpB = Graphics.FromImage(tmpB);
            }

            r1.X = 0;
            r1.Y = 0;
            r1.Width = this.Size.Width;
            r1.Height = this.Size.Height;
            gTmpB.FillRegion(sb_white, new Region(r1));

            // draw ring
            // draw ring left (normal part)
            r1.X = 0;
            r1.Y = 0;
            r1.Width = 48;
            r1.Height = this.Size.Height;

            r2.X = 0;
            r2.Y = 0;
            r2.Width = 48;
            r2.Height = 96;
            gTmpB.DrawImage(bmpTemplate, r1, r2, GraphicsUnit.Pixel);

            // draw ring right (normal part)
            r1.X = this.Size.Width - 48;

            r2.X = 48;

            gTmpB.DrawImage(bmpTemplate, r1, r2, GraphicsUnit.Pixel);  

            // draw bar 
            double barWidth;

            // barWidth is the block's left edge, not its width: for a 400 px control with Value 50
            // and MaxValue 100 it is 200, so the block spans pixels 200 to 280.
            barWidth = (this.Size.Width * value / maxValue);
            r1.X = (int)barWidth;
            r1.Width = 80;

            // r1 still has Y 0 and the control height from the right cap, so the block fills the
            // full height.
            gTmpB.FillRectangle(barBrush, r1);

            // When the edge lies inside the left cap, the cap from the edge to pixel 48 is redrawn
            // in grey; Value 5 on 400 px gives an edge at 20 and a grey piece 28 px wide, taken
            // from source x 20.
            if (barWidth < 48) // draw left grey ring template
            {
                // variables = currently visible part of the ring
                int rvWidth = 48 - (int)barWidth;

                r1.X = (int)barWidth;                 
                r1.Y = 0;
                r1.Width = rvWidth;
                r1.Height = this.Size.Height;

                r2.X = (int)barWidth;              
                r2.Y = 0;
                r2.Width = rvWidth;
                r2.Height = 96;

                gTmpB.DrawImage(bmpTemplateGrey, r1, r2, GraphicsUnit.Pixel);

            }

            // Once the edge itself is inside the right cap, everything to its right comes from the
            // grey image's right half. Value 95 on 400 px gives edge 380, numerV 20 and source x
            // 76, which is the last 20 px of the ring.
            if (barWidth >= this.Size.Width - 48 ) // draw right grey ring template
            {
                var numerV = this.Size.Width - (int)barWidth; // this is the size of the icon
                var numerP = (int)barWidth; // this is the icon truncation point on the left
                
                r1.X = numerP;
                r1.Y = 0;
                r1.Width = numerV;
                r1.Height = this.Size.Height;

                r2.X = 96-numerV;
                r2.Y = 0;
                r2.Width = numerV;
                r2.Height = 96;

                gTmpB.DrawImage(bmpTemplateGrey, r1, r2, GraphicsUnit.Pixel);

            }
            else if ((int)barWidth + 80 >= this.Size.Width - 48) // draw right grey ring template
            {
                // When only the block's right end reaches the right cap, the overlapped start of
                // the cap turns grey. Value 70 on 400 px gives edge 280 and end 360, so numerV is
                // 8 and numerP is 352, drawn from source x 48 onward.
                var numerV = (int)barWidth + 80 - (this.Size.Width - 48); // this is the size of the part that is not covered by the progress bar
                var numerP = (int)barWidth + 80 - numerV; // this is the cut off point where the progress bar actually changes to grey color for the right ring part

                r1.X = numerP;
                r1.Y = 0;
                r1.Width = numerV;
                r1.Height = this.Size.Height;

                r2.X = 48;
                r2.Y = 0;
                r2.Width = numerV;
                r2.Height = 96;

                gTmpB.DrawImage(bmpTemplateGrey, r1, r2, GraphicsUnit.Pixel);

            }

            // draw separators
            r1.X = 48;
            // The bands run between the caps, from x 48 across Width - 96 pixels. At the top they
            // are a 1 px row, a 4 px row and another 1 px row, and the bottom mirrors them.
            r1.Y = 0;
            r1.Width = this.Size.Width - 96;
            r1.Height = 1;
            gTmpB.FillRectangle(Const.SolidBrush.S1, r1);

            r1.Y = 1;
            r1.Height = 4;
            gTmpB.FillRectangle(Const.SolidBrush.S2, r1);

            r1.Y = 5;
            r1.Height = 1;
            gTmpB.FillRectangle(Const.SolidBrush.S3, r1);

            r1.Y = this.Size.Height - 6;
            gTmpB.FillRectangle(Const.SolidBrush.S3, r1);

            r1.Y = this.Size.Height - 5;
            r1.Height = 4;
            gTmpB.FillRectangle(Const.SolidBrush.S2, r1);

            r1.Y = this.Size.Height - 1;
            r1.Height = 1;
            gTmpB.FillRectangle(Const.SolidBrush.S1, r1);


            // draw text
            r1.X = 0;
            r1.Y = 0;
            r1.Width = this.Size.Width;
            r1.Height = this.Size.Height;
            gTmpB.DrawString(text,
                    font,
                    (solidBrush == null) ? sb_black : solidBrush,
                    r1,
                    sf);


            // The finished bitmap reaches the screen in a single draw, so the layers are never
            // shown partly built.
            Graphics g = e.Graphics;
            g.DrawImage(tmpB, 0, 0);
        }  
	}


    public class AnimatedProgressBar : ProgressBar
    {
        private Timer timer;

        public AnimatedProgressBar()
            : base()
        {
            timer = new Timer();
            timer.Interval = 500;
            timer.Tick += new System.EventHandler(timer_Tick);
        }

        public bool EnableTimer 
        {
            get
            {
                return timer.Enabled;
            }
            set
            {
                timer.Enabled = value;
            }
        }

        void timer_Tick(object sender, System.EventArgs e)
        {
            // With MaxValue 100, the value runs 0, 7.5, ... 97.5, then 105 exceeds the maximum and
            // resets to 0. One sweep therefore takes 14 ticks, which is 7 seconds.
            Value += 7.5;
            if (Value > MaxValue)
            {
                Value = 0;
            }
        }
    }
}
