/*
 * Draws a capacitor symbol next to a vertical bar filled in proportion to the discharge energy at
 * the current voltage, with the energy printed as text beside the bar. Setting Voltage rounds the
 * value and repaints. Each paint draws into an off-screen bitmap that is then copied to the
 * screen. Dual-stage units draw two capacitors side by side up to half of maxVoltage and two
 * stacked above it. Single-stage units draw one capacitor.
 */
namespace etray_core {
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

    /// <summary>
    /// does a pretty symbolic thing on screen...
    /// </summary>
    public class DischargeEnergy: TextLabel {

        /// <summary>
        /// Layout sizes in pixels: the bar width, the capacitor symbol width and height, the gap
        /// between two side-by-side capacitors, and the gap between the capacitors and the bar.
        /// </summary>
        private const int wBar = 18;
        private const int wCap = 26;
        private const int hCap = 32;
        private const int spaceCapCap = 3;
        private const int spaceCapBar = 8;

        protected System.Drawing.Bitmap bmpTemplate;
        /// <summary>
        /// Off-screen bitmap. It is created on the first paint at the control's size then and
        /// reused for every later paint.
        /// </summary>
        private System.Drawing.Bitmap bufl;

        protected Settings s;

        private bool dualStage;

        /// <summary>
        /// Upper voltage from Util.Unit.MaxThumpVoltage. In dual-stage mode, half of it decides
        /// which capacitor layout is drawn.
        /// </summary>
        public double maxVoltage;
        /// <summary>
        /// Cached at construction and used as the full-scale divisor of the bar fill.
        /// </summary>
        private double capacitor;
        /// <summary>
        /// Translated suffix appended to the energy number in the label text.
        /// </summary>
        private string formatCapacity;

        private double voltage;

        private System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.DarkBlue, 2);
        private System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.DarkBlue);


        public DischargeEnergy(): base() {

            this.BackColor = Color.White;

            s = SettingsSingleton.getInstance();

            this.Size = new System.Drawing.Size(100, 80);

            this.Alignment = StringAlignment.Near;
            this.Font = s.getSmallFont;
            this.SolidBrush = Const.SolidBrush.Text;
            this.sf.Alignment = StringAlignment.Far;
            this.sf.LineAlignment = StringAlignment.Far;

            this.maxVoltage = Util.Unit.MaxThumpVoltage;
            this.dualStage = s.UnitSettings.DualStage;
            this.capacitor = s.UnitSettings.Capacitor;
            this.formatCapacity = s.Translator.getTranslation("Format.Capacity");
        }

        public double Voltage {
            get { return voltage; }
            set {
                // Rounds to one decimal, so 12.34 is stored as 12.3, and then repaints at once
                // through Refresh.
                voltage = System.Math.Round(value, 1);
                this.Refresh();
            }
        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint. The bitmap copy covers the
        /// whole area anyway.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) {
        }

        /// <summary>
        /// Draws two plates with leads above and below them. For y=0, h=32 and w=26: the top plate
        /// is at 0+16-3=13, the bottom plate at 32-13=19, and the leads run at x+13 from 0 to 13
        /// and from 19 to 32.
        /// </summary>
        private void drawCap(System.Drawing.Graphics g, int x, int y, int w, int h) {
            int y1Cap1 = y + h / 2 - h / 10;
            int y1Cap2 = y + h - (y1Cap1 - y);
            int xCap = x + w / 2;

            g.DrawLine(pen, xCap, y, xCap, y1Cap1);
            g.DrawLine(pen, xCap, y1Cap2, xCap, y + h);
            g.DrawLine(pen, x, y1Cap1, x + w, y1Cap1);
            g.DrawLine(pen, x, y1Cap2, x + w, y1Cap2);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            if (bufl == null) {
                bufl = new System.Drawing.Bitmap(this.Size.Width, this.Size.Height);
            }

            System.Drawing.Graphics gl = System.Drawing.Graphics.FromImage(bufl);
            gl.FillRectangle(sb_white, 0, 0, this.Size.Width, this.Size.Height);

            int xCaps;
            int yCaps;

            ThumpCapabilities c = new ThumpCapabilities();
            // The maximal voltage for the set voltage is passed to the joule calculation below,
            // together with the voltage itself.
            double maximalSetVoltage = c.getMaxThumpVoltageForSetVoltage(voltage);

            if (dualStage) {
                if (voltage <= maxVoltage / 2) {

                    // For a width of 100, the first capacitor starts at 100-18-3-8-26-26=19 and
                    // the second at 19+26+3=48. This places the pair left of the bar.
                    xCaps = this.Width - wBar - spaceCapCap - spaceCapBar - wCap - wCap;
                    yCaps = 0;
                    drawCap(gl, xCaps, yCaps, wCap, hCap);

                    xCaps = xCaps + wCap + spaceCapCap;
                    drawCap(gl, xCaps, yCaps, wCap, hCap);
                } else {
                    // For a width of 100, this gives 100-18-8-26=48. The second capacitor is drawn
                    // 19 px lower at the same x, so the two symbols overlap vertically.
                    xCaps = this.Width - wBar - spaceCapBar - wCap;
                    yCaps = 0;
                    drawCap(gl, xCaps, yCaps, wCap, hCap);

                    yCaps = yCaps + 19;
                    drawCap(gl, xCaps, yCaps, wCap, hCap);
                }
            } else {
                xCaps = this.Width - wBar - spaceCapBar - wCap;
                yCaps = 0;
                drawCap(gl, xCaps, yCaps, wCap, hCap);

            }

            JouleCalculator jc = new JouleCalculator();
            // The capacitor value is read from the settings again here, while the bar scaling uses
            // the copy cached at construction.
            double joules = jc.calculateJoules(s.UnitSettings.Capacitor, voltage, maximalSetVoltage);

            // 4 Pixel: obere und untere Umrandung, 2 Pixel: Zwischen Rechteck und Bar
            // = Hoehe der Bar minus 6 Pixel
            int barHeight = this.Height - 4;

            // For a control of 100x80, the outline starts at x=80, y=1 and is 18 wide and 76 high.
            Rectangle rektBar = new Rectangle(this.Width - wBar - 2, 2 - 1, wBar, barHeight);
            gl.DrawRectangle(pen, rektBar);

            barHeight = barHeight - 2;
            // The fill is proportional to joules divided by the capacitor value. With Height 80,
            // barHeight is 74, so joules equal to half the capacitor gives 37 px. That fill is
            // placed at y=74-37+2=39 with height 38, so it grows upward from the bottom.
            int barFillHeight = (int)(((barHeight) * joules) / capacitor);

            Rectangle rektBarFill = new Rectangle(this.Width - wBar - 1, barHeight - barFillHeight + 2, 17, barFillHeight + 1);
            gl.FillRectangle(brush, rektBarFill);

            string txt;
            // Energies of 10 or more print with no decimals, so 12.6 becomes "13". Smaller
            // energies are reformatted with one decimal, so 4.26 becomes "4.3".
            txt = string.Format("{0:0}{1}", joules, formatCapacity);

            if (joules < 10.0) {
                txt = string.Format("{0:0.0}{1}", joules, formatCapacity);
            }

            // Text is updated as well, so the label's text matches what is drawn.
            this.Text = txt;
            // With far alignment on both axes, the text's right edge sits at Width-26 and its
            // bottom at Height+2. This puts the text to the left of the bar at the bottom.
            gl.DrawString(txt, this.font, sb_black, this.Width - wBar - 8, this.Height + 2, this.sf);

            // The finished bitmap is copied to the screen in one step. Only the Graphics is
            // disposed, because the bitmap is kept for the next paint.
            e.Graphics.DrawImage(bufl, 0, 0);
            gl.Dispose();

        }

        /// <summary>
        /// Releases the bitmap and the inherited string format and brushes, nulling the latter,
        /// then calls the base Dispose and forces a garbage collection.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (bufl != null) {
                bufl.Dispose();
            }

            sf.Dispose();
            sf = null;
            sb_black.Dispose();
            sb_black = null;
            sb_white.Dispose();
            sb_white = null;

            base.Dispose(disposing);
            GC.Collect();
        }
    }
}
