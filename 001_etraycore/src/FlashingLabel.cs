/*
 * Makes a text label blink: a 750 ms timer flips a visibility flag and repaints. Each paint fills
 * a fresh bitmap with white and draws the text only while the flag is set.
 */
using System.Windows.Forms;
using System.Drawing;
using static etray_core.Const;

namespace etray_core
{
	public class FlashingLabel : TextLabel
	{
		private Timer timer;
		private bool flag = true;

		public FlashingLabel()
		{
			timer = new Timer();
			timer.Interval = 750;

			timer.Tick += delegate(object sender, System.EventArgs ea)
			{
				flag = (flag) ? false : true;
				Invalidate();
			};
		}

		public bool FlashingEnabled
		{
			get
			{
				return timer.Enabled;
			}
			set
			{
				// Setting the flag before changing the timer means the text shows once flashing
				// stops, and each new flashing run starts in the visible phase.
				flag = true;
				Invalidate();
				timer.Enabled = value;
			}
		}

		public int FlashingInterval
		{
			get
			{
				return timer.Interval;
			}
			set
			{
				timer.Interval = value;
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			//Create an Image object and draw the string on it.
			Image iTmpc = new Bitmap(this.Size.Width, this.Size.Height);

			Graphics g = Graphics.FromImage(iTmpc);

			r1.X = 0;
			r1.Y = 0;
			r1.Width = this.Size.Width;
			r1.Height = this.Size.Height;
			g.FillRectangle(sb_white, r1);

			if (flag)
			{
				g.DrawString(text, font, (solidBrush == null)? sb_black : solidBrush, r1, sf);
			}							

			g.Dispose();
			g = e.Graphics;
			g.DrawImage(iTmpc, 0, 0);
			// The bitmap is built and disposed on every paint, so a change of size needs no extra
			// handling.
			iTmpc.Dispose();

			System.GC.Collect();
		}

		protected override void Dispose(bool disposing)
		{
			if (timer != null)
			{
				// Stopping the timer here means its handler no longer repaints this control after
				// disposal.
				timer.Enabled = false;
				timer = null;
			}
			base.Dispose (disposing);
		}
	}
}
