/*
 * Edits a serial number of fixed length, 20 by default, one character at a time. nextValue and
 * prevValue cycle the character at the current position through digits and uppercase letters, and
 * nextCharPosition stores it and moves on. Setting SerialNumber loads an existing value and resets
 * editing to the first position. OnPaint draws into an off-screen bitmap, highlights the cell
 * being edited and copies the result to the screen in one step. inputFinished is raised when the
 * final position is stored.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace etray_core
{
    internal class SerialNumberLabel : SelectableTextLabel
    {
        public event EventHandler<EventArgs> inputFinished;

        /// <summary>
        /// Width of one character cell, computed on the first paint and then cached; -1 means it
        /// has not been computed yet.
        /// </summary>
        private int charLength = -1;
        private RingBuffer<char> rb = new RingBuffer<char>(new char[]{
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V',
            'W', 'X', 'Y', 'Z'});

        private int pos;

        private char[] serialNumber;

        public SerialNumberLabel() : this(20)
        {
        }

        public SerialNumberLabel(int length)
        {
            serialNumber = new char[length];
        }

        public void nextValue()
        {
            rb.next();
            Invalidate();
        }

        public void prevValue()
        {
            rb.prev();
            Invalidate();
        }

        public void nextCharPosition()
        {
            // Once every position is filled, further calls neither write past the array nor raise
            // inputFinished again.
            if (pos >= serialNumber.Length)
                return;
            serialNumber[pos] = rb.Current;
            pos++;
            if (pos >= serialNumber.Length)
            {
                if (inputFinished != null)
                {
                    inputFinished(this, new EventArgs());
                }
                return;
            }
            // Preselects the character already stored at the next position, so moving on without
            // changes keeps the loaded serial number.
            rb.Current = serialNumber[pos];
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // refresh background is handled in OnPaint
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Settings settings = SettingsSingleton.getInstance();
            Bitmap bm = new Bitmap(Size.Width, Size.Height);
            Graphics g = Graphics.FromImage(bm);

            g.FillRegion(sb_white, new Region(new Rectangle(0, 0, Size.Width, Size.Height)));

            if (charLength == -1)
            {
                // Spreads the preferred width, minus half the scaled template width and a 10-pixel
                // margin, evenly over all cells.
                charLength = (GetPreferedSize().Width - Util.scaledWidth(bmpTemplate.Width/2) - Util.scaledWidth(10)) / serialNumber.Length;
            }

            // Cells overlap by 3 pixels, so cell i starts at half the scaled template width plus i
            // times (charLength - 3). With charLength 20, cell 2 starts 34 pixels past that point.
            Rectangle r = new Rectangle(Util.scaledWidth(bmpTemplate.Width/2) + charLength * pos - 3 * pos, 0, charLength, Size.Height);

            g.FillRectangle(new SolidBrush(Color.LightGray), r);

            // Draws the left and right 48-by-96 halves of the template, scaled to fit the
            // control's two edges.
            g.DrawImage(bmpTemplate, new Rectangle(0, 0, (int)(48 * settings.GraphicScale.Width),
                Size.Height), new Rectangle(0, 0, 48, 96), GraphicsUnit.Pixel);
            g.DrawImage(bmpTemplate, new Rectangle(Size.Width - (int)(48 * settings.GraphicScale.Width), 0,
                (int)(48 * settings.GraphicScale.Width), Size.Height), new Rectangle(48, 0, 48, 96), GraphicsUnit.Pixel);

            // Fills the band between the end caps with 1-, 4- and 1-pixel stripes at the top,
            // mirrored at the bottom.
            r = new Rectangle(48, 0, Size.Width - 96, 1);
            g.FillRectangle(Const.SolidBrush.S1, r);

            r.Y = 1;
            r.Height = 4;
            g.FillRectangle(Const.SolidBrush.S2, r);

            r.Y = 5;
            r.Height = 1;
            g.FillRectangle(Const.SolidBrush.S3, r);

            r.Y = Size.Height - 6;
            g.FillRectangle(Const.SolidBrush.S3, r);

            r.Y = Size.Height - 5;
            r.Height = 4;
            g.FillRectangle(Const.SolidBrush.S2, r);

            r.Y = Size.Height - 1;
            r.Height = 1;
            g.FillRectangle(Const.SolidBrush.S1, r);

            StringFormat.Alignment = StringAlignment.Center;
            StringFormat.LineAlignment = StringAlignment.Center;
            for(int i=0; i<serialNumber.Length; i++)
            {
                // The position being edited shows the ring buffer's candidate rather than the
                // stored character.
                string text = (pos == i) ? rb.Current.ToString() : serialNumber[i].ToString();
                r = new Rectangle(Util.scaledWidth(bmpTemplate.Width/2) + charLength * i  - 3 * i, 0, charLength, Size.Height);
                g.DrawString(text, Font, sb_black, r, StringFormat);
            }
            Graphics g2 = e.Graphics;
            g2.DrawImage(bm, 0, 0);
            g.Dispose();
            bm = null;
            GC.Collect();
        }

        protected override void Dispose(bool disposing)
        {
            bmpTemplate.Dispose();
            bmpTemplate = null;
            sb_black.Dispose();
            sb_black = null;
            sb_white.Dispose();
            sb_white = null;
            base.Dispose(disposing);
        }

        public override Size GetPreferedSize()
        {
            SettingsSingleton.getInstance();
            Graphics graph = Graphics.FromImage(new Bitmap(100, 100));
            float value = Single.MinValue;
            foreach (char c in rb.asList())
            {

                StringBuilder builder = new StringBuilder();
                builder.Append(c, serialNumber.Length);
                // Measures one character repeated to the serial number's length, plus 2 pixels per
                // character and the scaled template width with its margin. The widest result
                // across all characters is kept.
                float current = graph.MeasureString(string.Format("{0}", builder.ToString()), Font).Width + 2*serialNumber.Length + Util.scaledWidth(bmpTemplate.Width + Util.scaledWidth(20));

                if (current > value) value = current;
            }
            graph.Dispose();
            return new Size((int)value, Util.scaledHeight(bmpTemplate.Height));
        }

        public void inputFinishedEvent()
        {
            if (inputFinished != null)
            {
                EventArgs eventArgs = new EventArgs();
                inputFinished(this, eventArgs);
            }
        }

        public char[] SerialNumber { 
            get { return serialNumber; } 
            set
            {
                serialNumber = value;
                pos = 0;
                // The assigned array becomes the new serial number and sets its length. It must
                // hold at least one character, because index 0 is read here.
                rb.Current = serialNumber[pos];
            }
        }
    }
}
