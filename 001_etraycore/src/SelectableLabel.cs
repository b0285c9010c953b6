/*
 * Panel that can show a focus ring. It paints a white background and, while focused, draws a ring
 * from the four 48 by 48 quadrants of the Ring template at the corners, joined by edge strips in
 * three bands. focusOn and focusOff set the flag and invalidate, so OnPaint redraws. Each paint is
 * composed in an offscreen bitmap and copied to the screen with one draw.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core
{
	public class SelectableLabel : Panel
	{
		bool focus = false;
        protected Bitmap bmpTemplate = ResourceManager.Ring;

		public SelectableLabel()
		{
		}

        public void focusOn() {
			focus = true;
			Invalidate();
		}

		public void focusOff() {
			focus = false;
			Invalidate();
		}       

		/// <summary>
		/// Left empty because OnPaint covers the whole client area with an opaque image.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			Settings settings = SettingsSingleton.getInstance();
			Bitmap bmpRing;

			bmpRing = new Bitmap(this.Size.Width, this.Size.Height);

			Graphics gr2 = Graphics.FromImage(bmpRing);
			gr2.FillRegion(new SolidBrush(Color.White), new Region(new Rectangle(0, 0, this.Size.Width, this.Size.Height)));

			// if selected draw the ring
			if (focus)
			{
				// Corner widths scale with GraphicScale.Width while heights stay at 48 pixels. The
				// source rectangles take the template's top-left, bottom-left, top-right and
				// bottom-right quadrants, in that order.
				gr2.DrawImage(bmpTemplate,
					new Rectangle(0, 0, (int)(48 * settings.GraphicScale.Width), 48),
					new Rectangle(0, 0, 48, 48), GraphicsUnit.Pixel);
				gr2.DrawImage(bmpTemplate,
					new Rectangle(0, Size.Height - 48, (int)(48 * settings.GraphicScale.Width), 48),
					new Rectangle(0, 48, 48, 48), GraphicsUnit.Pixel);
				gr2.DrawImage(bmpTemplate,
					new Rectangle(Size.Width - (int)(48 * settings.GraphicScale.Width), 0, (int)(48 * settings.GraphicScale.Width), 48),
					new Rectangle(48, 0, 48, 48), GraphicsUnit.Pixel);
				gr2.DrawImage(bmpTemplate,
					new Rectangle(Size.Width - (int)(48 * settings.GraphicScale.Width), Size.Height - 48, (int)(48 * settings.GraphicScale.Width), 48),
					new Rectangle(48, 48, 48, 48), GraphicsUnit.Pixel);

				// The top strip runs between the unscaled 48-pixel corners: S1 on row 0, S2 over
				// rows 1 to 4, and S3 on row 5.
				Rectangle rect = new Rectangle(48, 0, Size.Width - 96, 1);
				gr2.FillRectangle(Const.SolidBrush.S1, rect);
				rect.Y = 1;
				rect.Height = 4;
				gr2.FillRectangle(Const.SolidBrush.S2, rect);
				rect.Y = 5;
				rect.Height = 1;
				gr2.FillRectangle(Const.SolidBrush.S3, rect);

				// The bottom strip mirrors the top one. For a height of 100, S3 is on row 94, S2
				// covers rows 95 to 98, and S1 is on row 99.
				rect.Y = Size.Height - 6;
				gr2.FillRectangle(Const.SolidBrush.S3, rect);
				rect.Y = Size.Height - 5;
				rect.Height = 4;
				gr2.FillRectangle(Const.SolidBrush.S2, rect);
				rect.Y = Size.Height - 1;
				rect.Height = 1;
				gr2.FillRectangle(Const.SolidBrush.S1, rect);

				// The left and right edges repeat the same S1, S2, S3 banding as columns, from y
				// 48 down to height minus 48.
				rect = new Rectangle(0, 48, 1, Size.Height - 96);
				gr2.FillRectangle(Const.SolidBrush.S1, rect);
				rect.X = 1;
				rect.Width = 4;
				gr2.FillRectangle(Const.SolidBrush.S2, rect);
				rect.X = 5;
				rect.Width = 1;
				gr2.FillRectangle(Const.SolidBrush.S3, rect);

				rect.X = Size.Width - 6;
				gr2.FillRectangle(Const.SolidBrush.S3, rect);
				rect.X = Size.Width - 5;
				rect.Width = 4;
				gr2.FillRectangle(Const.SolidBrush.S2, rect);
				rect.X = Size.Width - 1;
				rect.Width = 1;
				gr2.FillRectangle(Const.SolidBrush.S1, rect);
			}

			// The composed image is copied in one call. The offscreen Graphics is then disposed
			// and a full garbage collection is forced to reclaim the bitmap.
			Graphics gr = e.Graphics;
			gr.DrawImage(bmpRing, 0, 0);
			gr2.Dispose();
			bmpRing = null;
			GC.Collect();
		}
	}
}
