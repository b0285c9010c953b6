/*
 * Draws text as several centred lines on a white background, splitting it on newline and '|'. Each
 * paint measures the lines and shrinks one shared font a point at a time until the widest line
 * fits the control. It then draws every line in that font at a fixed vertical step.
 */
using System.Drawing;
using System.Windows.Forms;
using static etray_core.Const;

namespace etray_core
{
	public class MultilineTextLabel : TextLabel
	{
        float lineSpacing = 0;
	
		public MultilineTextLabel()
		{
		}

        public float LineSpacing
        {
            get { return lineSpacing; }
            set { lineSpacing = value; }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            r1.X = 0;
            r1.Y = 0;
            r1.Width = this.Size.Width;
            r1.Height = this.Size.Height;
            e.Graphics.FillRectangle(sb_white, r1);

            string[] textLines = getTextLines();
            // Null text leaves only the white fill; text with no separators still yields one line.
            if (textLines != null && textLines.Length > 0)
            {
                float posx = 0;
                float posy = 0;

                // The height of "A" serves as the line height, both for centring and for each
                // line's rectangle. For a 100 px high control with 3 lines of 20 px, posy = 50 -
                // 30 - 10 = 10.
                SizeF size = e.Graphics.MeasureString("A", this.Font);

                // Centering the block
                posy = this.Size.Height / 2 - textLines.Length * size.Height / 2 - 10;

                System.Drawing.SolidBrush brush;
                brush = (solidBrush == null) ? sb_black : solidBrush;

                RectangleF r = new RectangleF(posx, posy, this.Size.Width, size.Height);

                Font drawFont = font;

                for (int i = 0; i < textLines.Length; i++)
                {
                    // Trim removes the carriage return left behind by CRLF line ends, as well as
                    // surrounding spaces.
                    string l = textLines[i].Trim();
                    size = e.Graphics.MeasureString(l, this.Font);
                    // drawFont carries over from line to line, so after the loop it is the size
                    // the widest line needed. Shrinking stops once the size reaches 5 points or
                    // less.
                    while (size.Width > this.Size.Width && drawFont.Size > 5)
                    {
                        drawFont = new Font(drawFont.Name, drawFont.Size - 1, drawFont.Style);
                        size = e.Graphics.MeasureString(l, drawFont);
                    }
                }

                for (int i = 0; i < textLines.Length; i++)
                {
                    e.Graphics.DrawString(textLines[i].Trim(), drawFont, brush, r, sf);
                    // Each line moves down by the line height times (1 + LineSpacing); with a
                    // height of 20 and LineSpacing 0.5 the step is 30.
                    r.Y += r.Height + r.Height * LineSpacing;
                }
            }

            System.GC.Collect();
        }

        private string[] getTextLines()
        {
            if (Text == null)
            {
                return null;
            }
            else
            {
                return Text.Split('\n', '|');
            }
        }

    }
}
