/*
 * Draws a list whose lines each show an optional icon followed by text. The constructor copies
 * each item's key and text into the inherited buffer and measures the widest text, which sets the
 * text column width and the preferred width. drawLine then paints one line per call, decoding
 * icons from bytes when needed and caching the decoded image in the items array.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace etray_core
{
    class ScrollingIconTextItemList : ScrollingItemList
    {
        public struct IconText
        {
            public object key;
            public Image icon;
            public string text;
            /// <summary>
            /// The icon in its encoded form (e.g. the bytes of a bitmap file), or null. When set,
            /// icon may be dropped to save memory and is decoded again from these bytes when the
            /// line is drawn.
            /// </summary>
            public byte[] iconAsByte;
        }
        protected IconText[] items;
        protected Pen iconBorder = new Pen(Color.Black, 1.0f);

        public ScrollingIconTextItemList(IconText[] items, Font font)
            : base(font)
        {
            this.items = items;

            lb = new LinearBuffer<KeyValuePair<object, string>>();

            foreach (IconText t in items)
            {
                lb.asList().Add(new KeyValuePair<object, string>(t.key, t.text));
            }

            // The temporary bitmap exists only to supply a Graphics for MeasureString; its size
            // does not bound the measured widths.
            using (Image tempImage = new Bitmap(300, 100))
            using (Graphics gTemp = Graphics.FromImage(tempImage))
                foreach (IconText t in items)
                {
                    float width = gTemp.MeasureString(t.text, font).Width;
                    if (width > maxWidth) maxWidth = width;
                }

            sf.Alignment = StringAlignment.Near;
        }

        public bool UseIconSize { get; set; }

        protected override void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g)
        {
            if (line >= items.Length)
            {
                return;
            }
            // IconText is a struct, so the decoded image is written through the array element,
            // which keeps it cached for later draws. The stream stays open because a Bitmap built
            // from a stream keeps reading it.
            if (items[line].icon == null && items[line].iconAsByte != null)
            {
                items[line].icon = new Bitmap(new MemoryStream(items[line].iconAsByte));
            }
            Image icon = items[line].icon;

            // Without an icon, the text is centred across the whole line box. The icon path below
            // sets the alignment back to Near before drawing.
            if (icon == null)
            {
                sf.Alignment = StringAlignment.Center;
                g.DrawString(items[line].text, font, sb_black, lineBox, sf);
                return;
            }

            // With UseIconSize, the icon keeps its pixel size and is centred vertically: a box at
            // Y 100, Height 40 with a 16-pixel icon gives y 112. Otherwise the icon fills a 2:1
            // box of the font size, e.g. 24 by 12 for size 12.
            Rectangle iconBounds = UseIconSize ? new Rectangle((int)(lineBox.X + 40 * SettingsSingleton.getInstance().GraphicScale.Width), lineBox.Y + lineBox.Height / 2 - icon.Size.Height / 2, icon.Size.Width, icon.Size.Height) :
                new Rectangle(lineBox.X + Util.scaledWidth(40), (int)(lineBox.Y + lineBox.Height / 2 - font.Size / 2), (int)font.Size * 2, (int)font.Size);

            g.DrawImage(icon, iconBounds, new Rectangle(0,0, icon.Width, icon.Height), GraphicsUnit.Pixel);
            if (iconBorder != null) g.DrawRectangle(iconBorder, iconBounds);

            // Reuses the icon box for the text: it moves right past the icon plus a scaled gap,
            // becomes maxWidth wide, and grows by a scaled 10 above and below.
            iconBounds.X += iconBounds.Width + Util.scaledWidth(10);
            iconBounds.Width = (int)maxWidth;
            iconBounds.Y -= Util.scaledHeight(10);
            iconBounds.Height += Util.scaledHeight(20);
            sf.Alignment = StringAlignment.Near;
            g.DrawString(items[line].text, font, sb_black, iconBounds, sf);
        }

        public Pen IconBorder
        {
            get { return iconBorder; }
            set { iconBorder = value; }
        }

        public override int GetPreferedWidth()
        {
            // Adds the widest text, the scaled template width, two font sizes (the default icon
            // width) and a scaled 20 margin.
            return (int)(maxWidth + this.bmpTemplate.Width * s.GraphicScale.Width + this.font.Size * 2 + 20 * s.GraphicScale.Width);
        }
    }
}
