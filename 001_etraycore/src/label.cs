/*
 * Provides picture-box controls that render one string centred on a white background. TextLabel
 * keeps its own font and text, and shrinks the font whenever the size, font or text changes so
 * that the string fits the width. SelectableTextLabel paints off-screen and, when focused, adds a
 * frame taken from a ring bitmap. RotatingLabel takes its text from an IDataSource cursor and
 * repaints when that cursor moves, sizing itself to the longest value so it need not grow while
 * stepping.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace etray_core
{
    public class TextLabel : PictureBox
    {
        protected Font font;
        protected Font adjustedFont;
        protected string text;
        protected StringFormat sf;
        protected SolidBrush sb_black = new SolidBrush(Color.Black);
        protected SolidBrush sb_white = new SolidBrush(Color.White);
        protected SolidBrush solidBrush;
        protected Rectangle r1 = new Rectangle();
        protected Rectangle r2 = new Rectangle();
        protected Settings settings;

        public TextLabel()
            : base()
        {
            settings = SettingsSingleton.getInstance();
            sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
        }

        protected override void OnResize(EventArgs eventg)
        {
            calculateAdjustedFontSize();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
          // Fills the whole client area white and draws the text centred through sf. It uses the
          // shrunk font when one was computed, and black unless SolidBrush was set.
          r1.X = 0;
          r1.Y = 0;
          r1.Width = this.Size.Width;
          r1.Height = this.Size.Height;
          e.Graphics.FillRectangle(sb_white, r1);
          e.Graphics.DrawString(this.text, adjustedFont != null ? adjustedFont : font, solidBrush == null ? sb_black : solidBrush, r1, sf);
          System.GC.Collect();
        }

        public virtual Size GetPreferedSize()
        {
            return GetPreferedSize(this.text);
        }

        public virtual Size GetPreferedSize(string value)
        {
            if (value == null)
            {
                value = "";
            }
            Bitmap bmp = new Bitmap(100, 100);
            Graphics g = Graphics.FromImage(bmp);
            // Measures on a throwaway 100 by 100 bitmap. The width gets 10 px of padding, and the
            // height is the font size in points plus 20, so a 12-point font gives 32 whatever the
            // text.
            Size s = new Size((int)(g.MeasureString(value, this.font).Width) + 10, (int)(this.font.Size + 20));
            g.Dispose();
            return s;
        }

        /// <summary>
        /// Starts from the configured font and lowers it one point at a time until the text fits
        /// the control width or the size reaches 5 or less. A 12-point string measuring 150 px in a
        /// 100 px control tries 11, 10 and so on, stopping at the first size that fits. It does not
        /// invalidate; callers that need a repaint do that themselves.
        /// </summary>
        protected void calculateAdjustedFontSize()
        {
            if (font == null)
            {
                return;
            }
            Image b = new Bitmap(this.Size.Width, this.Size.Height);
            Graphics g = Graphics.FromImage(b);
            adjustedFont = font;
            SizeF stringSize = g.MeasureString(this.Text, adjustedFont);

            while (stringSize.Width > Size.Width && adjustedFont.Size > 5)
            {
                adjustedFont = new Font(adjustedFont.Name, adjustedFont.Size - 1, adjustedFont.Style);

                stringSize = g.MeasureString(this.Text, adjustedFont);

            }
        }

        /// <summary>
        /// Overrides Control.Font with a separate field, so the base control font is not used for
        /// drawing. Assigning it recomputes the shrunk font but does not repaint.
        /// </summary>
        public override Font Font
        {
            get
            {
                return this.font;
            }
            set
            {
                this.font = value;
                calculateAdjustedFontSize();
            }
        }

        public void setText(string text)
        {
            this.Text = text;
            calculateAdjustedFontSize();
        }

        public void setVisible(bool value)
        {
            Visible = value;
        }

        /// <summary>
        /// Declared without override, so this hides Control.Text; code that holds the control as a
        /// Control reads and writes the base property instead.
        /// </summary>
        public virtual string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                // An unchanged value on a visible label is ignored. Any other assignment,
                // including an equal value while the label is hidden, stores the text (null as
                // empty), refits the font, shows the label and schedules a repaint.
                if ((this.text != null) && (this.text.Equals(value)) && (this.Visible))
                {
                    return;
                }
                this.text = value == null ? "" : value;
                calculateAdjustedFontSize();
                if (!this.Visible)
                {
                    this.Visible = true;
                }
                this.Invalidate();
            }
        }

        public SolidBrush SolidBrush
        {
            get
            {
                return solidBrush;
            }
            set
            {
                solidBrush = value;
                this.Invalidate();
            }
        }

        public StringFormat StringFormat
        {
            get
            {
                return this.sf;
            }
            set
            {
                this.sf = value;
            }
        }

        public StringAlignment Alignment
        {
            set
            {
                this.sf.Alignment = value;
            }
        }
    }

    public class SelectableTextLabel : TextLabel
    {
        protected Bitmap bmpTemplate = ResourceManager.Ring;
     
        private bool focus;

        public SelectableTextLabel()
            : base()
        {
        }

        public void focusOn()
        {
            focus = true;
            Invalidate();
        }

        public void focusOff()
        {
            focus = false;
            Invalidate();
        }
       
        /// <summary>
        /// Left empty so the background is not erased before OnPaint, which covers the whole area
        /// itself from an off-screen bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Settings settings = SettingsSingleton.getInstance();
            Bitmap bmp = new Bitmap(Size.Width, Size.Height);
            Graphics g = System.Drawing.Graphics.FromImage(bmp);
            g.FillRegion(sb_white, new Region(new Rectangle(0, 0, this.Size.Width, this.Size.Height)));

            // The left half of the ring bitmap (source columns 0 to 48) is stretched to the left
            // edge and the right half to the right edge, each 48 px times the horizontal scale.
            // Between them, bands are drawn along the top and mirrored at the bottom: 1 px of S1,
            // 4 scaled px of S2 and 1 scaled px of S3, counted inward from each edge.
            if (focus)
            {
                g.DrawImage(bmpTemplate, new Rectangle(0, 0, (int)(48 * settings.GraphicScale.Width), this.Size.Height), new Rectangle(0, 0, 48, 96),
                    GraphicsUnit.Pixel);
                g.DrawImage(bmpTemplate, new Rectangle((Size.Width-((int)(48 * settings.GraphicScale.Width))), 0, (int)(48 * settings.GraphicScale.Width), this.Size.Height), new Rectangle(48, 0, 48, 96),
                    GraphicsUnit.Pixel);

                Rectangle rh = new Rectangle(48, 0, this.Size.Width - 96, 1);
                g.FillRectangle(Const.SolidBrush.S1, rh);
                rh.Y = Util.scaledHeight(1);
                rh.Height = Util.scaledHeight(4);
                g.FillRectangle(Const.SolidBrush.S2, rh);
                rh.Y = Util.scaledHeight(5);
                rh.Height = Util.scaledHeight(1);
                g.FillRectangle(Const.SolidBrush.S3, rh);
                rh.Y = Size.Height - Util.scaledHeight(6);
                g.FillRectangle(Const.SolidBrush.S3, rh);
                rh.Y = Size.Height - Util.scaledHeight(5);
                rh.Height = Util.scaledHeight(4);
                g.FillRectangle(Const.SolidBrush.S2, rh);
                rh.Y = Size.Height - Util.scaledHeight(1);
                rh.Height = Util.scaledHeight(1);
                g.FillRectangle(Const.SolidBrush.S1, rh);

            }
            // Text is drawn with the full configured Font and always in black; the shrunk font and
            // the SolidBrush property are not used here.
            g.DrawString(this.Text, this.Font, sb_black, new Rectangle(0, 0, this.Size.Width, this.Size.Height), this.StringFormat);
            Graphics gr = e.Graphics;
            gr.DrawImage(bmp, 0, 0);
            g.Dispose();
            bmp = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Disposes the ring template and both brushes and nulls the fields, so a second Dispose
        /// skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (bmpTemplate != null)
            {
               bmpTemplate.Dispose();
            }
            bmpTemplate = null;
            if (sb_black != null)
            {
                sb_black.Dispose();
            }
            sb_black = null;
            if (sb_white != null)
            {
                sb_white.Dispose();
            }
            sb_white = null;
            base.Dispose(disposing);
        }

        public override Size GetPreferedSize(string value)
        {
            Settings settings = SettingsSingleton.getInstance();
            Bitmap bmp = new Bitmap(100, 100);
            Graphics g = Graphics.FromImage(bmp);
            
            SizeF stringSize = g.MeasureString(value, this.Font);
            // Width is the text width plus half the template width minus 10, both scaled, and
            // never less than the scaled template width. With a 96 px template at scale 1, text
            // measuring 120 px gives 158, and text measuring 30 px gives 68, which is raised to
            // 96.
            int width = (int)(stringSize.Width + ((bmpTemplate.Width / 2) * settings.GraphicScale.Width - 10 * settings.GraphicScale.Width));
            
            if (width < (int)(bmpTemplate.Width * settings.GraphicScale.Width))
            {
                width = (int)(bmpTemplate.Width * settings.GraphicScale.Width);
            }
            
            Size s = new Size(width, (int)(bmpTemplate.Height* settings.GraphicScale.Height));
            g.Dispose();
            return s;
        }
    }

    public class RotatingLabel : SelectableTextLabel
    {
        IDataSource ds;
       
        public RotatingLabel(IDataSource dataSource)
            : base()
        {
            this.ds = dataSource;
            // Any cursor move that the data source raises, including setCurrentKey called from
            // elsewhere, refreshes the text.
            ds.valueChanged += (sender, ea) =>
            {
                this.update();
            };
        }

        /// <summary>
        /// The data source already raises valueChanged on a real move, so update can run twice. The
        /// second Text assignment is ignored as unchanged, but Update still forces a repaint.
        /// </summary>
        public void nextValue()
        {
            ds.nextValue();
            this.update();
        }

        public void prevValue()
        {
            ds.prevValue();
            this.update();
        }

        private void update()
        {
            this.Text = ds.currentValue().Value;
            this.Update();
        }

        public KeyValuePair<int, string> Current
        {
            get
            {
                return ds.currentValue();
            }
        }

        public IDataSource DataSource
        {
            get
            {
                return ds;
            }
            set
            {
                ds = value;
                this.update();
            }
        }

        public override Size GetPreferedSize()
        {
            return this.GetPreferedSize(ds.getLongestValue());
        }

    }
}
