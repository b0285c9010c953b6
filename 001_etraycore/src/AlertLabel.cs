/*
 * Draws a text label through its own off-screen bitmap and, while AlertEnabled is on, flashes the
 * background after each text change. Setting Text restarts a 100 ms timer whose ticks repaint the
 * control, and each paint advances a fade counter. The background stays lime for the first sixteen
 * paints, then lightens by 10 per channel on each paint until it reaches white, which stops the
 * timer. Setting AlertEnabled either way clears the alert, so paints use the plain white fill
 * until the text changes again.
 */
using System.Drawing;
using System.Windows.Forms;

namespace etray_core
{
    public class AlertLabel : TextLabel
    {
        private bool alert = false;
        private Timer timer;
        private int fadeCount = 0;
        private Color fadeColor;
        /// <summary>
        /// Created at the control's size on the first paint and reused for every later paint.
        /// </summary>
        private Bitmap bTmp;
        private bool alertEnabled = false;

        protected System.Drawing.SolidBrush sb_green = new System.Drawing.SolidBrush(Color.Lime);

        public AlertLabel()
        {
            timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate(object sender, System.EventArgs ea)
            {
                Invalidate();
            };
        }

        /// <summary>
        /// Left empty because OnPaint fills the whole area itself, so a separate background erase
        /// adds nothing.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (bTmp == null)
            {
                bTmp = new Bitmap(this.Size.Width, this.Size.Height);
            }
            Graphics g = Graphics.FromImage(bTmp);

            // Paints with fadeCount 1 to 15 keep the previous lime. Lime is (0,255,0), so red and
            // blue climb 0, 10, ... 250 and then clamp to 255, reaching white on the 26th
            // lightening step. At one paint per 100 ms tick that is about 1.6 s of lime, then
            // about 2.6 s of fade.
            if (fadeCount == 0)
            {
                fadeColor = Color.Lime;
            }
            else if (fadeCount > 15)
            {
                fadeColor = Color.FromArgb(((fadeColor.R <= 245) ? fadeColor.R + 10 : 255), ((fadeColor.G <= 245) ? fadeColor.G + 10 : 255), ((fadeColor.B <= 245) ? fadeColor.B + 10 : 255));
                if ((fadeColor.R == 255) && (fadeColor.G == 255) && (fadeColor.B == 255))
                {
                    timer.Enabled = false;
                }
            }

            Rectangle r = new Rectangle(0, 0, Size.Width, Size.Height);
            g.FillRectangle((alert) ? new System.Drawing.SolidBrush(fadeColor) : sb_white, r);
            g.DrawString(text, font, (solidBrush == null) ? sb_black : solidBrush, r, sf);
            Graphics gTmp = e.Graphics;
            gTmp.DrawImage(bTmp, 0, 0);
            g.Dispose();
            fadeCount++;
            
            System.GC.Collect();
        }

        public override string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (AlertEnabled)
                {
                    alert = true;
                    fadeCount = 0;
                    // Disabling before enabling restarts the interval, so a text change in the
                    // middle of a fade starts a fresh fade from lime.
                    timer.Enabled = false;
                    timer.Enabled = true;
                }
                Invalidate();
            }
        }

        public bool AlertEnabled
        {
            set
            {
                alertEnabled = value;
                if (value == false)
                {
                    timer.Enabled = false;
                }
                alert = false;
                Invalidate();
            }
            get
            {
                return alertEnabled;
            }
        }
    }
}
