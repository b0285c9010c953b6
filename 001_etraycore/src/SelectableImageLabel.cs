/*
 * A panel that paints one of two images, chosen by its selected flag and stretched to the panel
 * size, and re-raises mouse presses as its own clickDown and clickUp events. Setting
 * NonSelectedImage sizes the panel to that image, and ScaleFactor then scales the current size, so
 * the image must be set before the scale.
 */
using System;
using etray_core;

namespace etray_core
{
    public class SelectableImageLabel : System.Windows.Forms.Panel
    {
        private float scaleFactor = 1.0f;
        private bool selected = false;
        System.Drawing.Image selectedImage;
        System.Drawing.Image nonSelectedImage;


        public System.Drawing.Image NonSelectedImage
        {
            get { return nonSelectedImage; }
            // Resizes the panel to the image, which replaces any earlier ScaleFactor result. A
            // null value throws when its Size is read.
            set { nonSelectedImage = value; this.Size = value.Size; }
        }
        public System.Drawing.Image SelectedImage
        {
            get { return selectedImage; }
            set { selectedImage = value; }
        }
        public float ScaleFactor
        {
            get { return scaleFactor; }
            // Multiplies the current size, so repeated sets compound: 100 by 50 at 1.5 becomes 150
            // by 75, and 1.5 again gives 225 by 112 after truncation.
            set { scaleFactor = value; this.Size = new System.Drawing.Size((int)(this.Size.Width * value), (int)(this.Size.Height * value)); }
        }

        public bool Selected
        {
            get { return selected; }
            set { 
                bool changed = (this.selected != value);
                this.selected = value;
                // Refresh repaints at once, and only when the flag actually flips. When
                // SelectableImageBuffer sets every label, at most the old and the new current
                // label redraw.
                if (changed)
                {
                    this.Refresh();
                }
            }
        }
        public String Description
        {
            get;
            set;
        }
        public SelectableImageLabel()
        {
            MouseDown += new System.Windows.Forms.MouseEventHandler(mouseDown);
            MouseUp += new System.Windows.Forms.MouseEventHandler(mouseUp);
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            //do nothing (get rid of gray background)
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            System.Drawing.Graphics g = e.Graphics;
            System.Drawing.Image img = selected ? SelectedImage : NonSelectedImage;
            // When the current state has no image, the label paints a white 10-pixel square and a
            // red cross across the panel.
            if (img == null)
            {
                System.Drawing.SolidBrush white_brush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                g.FillRectangle(white_brush, new System.Drawing.Rectangle(0, 0, 10, 10));

                System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.Red, 5);
                g.DrawLine(p, 0, 0, this.Size.Width, this.Size.Height);
                g.DrawLine(p, 0, this.Size.Height, this.Size.Width, 0);

                p.Dispose(); p = null;
                white_brush.Dispose(); white_brush = null;
                return;
            }

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(img);

            // The source rectangle always uses the NonSelectedImage size, so the selected image is
            // expected to match it; a larger selected image is cropped to that area.
            g.DrawImage(bmp,
                new System.Drawing.Rectangle(0, 0, this.Size.Width, this.Size.Height), //destination (our panel size)
                new System.Drawing.Rectangle(0, 0, NonSelectedImage.Width, NonSelectedImage.Height), //src (full size of the nonselected image)
                System.Drawing.GraphicsUnit.Pixel);

            bmp.Dispose();
            bmp = null;
        }


        public event EventHandler<System.EventArgs> clickDown;
        public event EventHandler<System.EventArgs> clickUp;

        /// <summary>
        /// Raises clickDown with this label as sender and empty EventArgs, so listeners receive no
        /// button or position. mouseUp does the same for clickUp.
        /// </summary>
        public void mouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (clickDown != null)
            {
                System.EventArgs outEvt = new System.EventArgs();
                clickDown(this, outEvt);
            }
        }
        public void mouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (clickUp != null)
            {
                System.EventArgs outEvt = new System.EventArgs();
                clickUp(this, outEvt);
            }
        }
    }
}
