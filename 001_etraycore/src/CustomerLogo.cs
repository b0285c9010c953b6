/*
 * Picture box that shows the customer logo bitmap from ResourceManager at its own size, or paints
 * a background-filled area when there is no logo.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using static etray_core.Util;

namespace etray_core
{
    public class CustomerLogo : PictureBox
    {
        #region members

        private Bitmap bmp;

        #endregion

        #region methods

        public CustomerLogo()
        {
            this.bmp = ResourceManager.CustomerLogo;
            // Without a logo the control falls back to a fixed 610 by 150 size, which OnPaint then
            // fills with the background brush.
            base.Size = bmp != null ? bmp.Size : new Size(610, 150);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (bmp == null)
            {
                pe.Graphics.FillRectangle(Const.SolidBrush.Background, 0, 0, Size.Width, Size.Height);
            }
            else
            {
                pe.Graphics.DrawImage(bmp, 0, 0);
            }
            base.OnPaint(pe);
        }

        #endregion
    }
}
