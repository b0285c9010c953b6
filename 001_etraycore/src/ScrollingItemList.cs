/*
 * Shows a vertical list of text items from a LinearBuffer cursor, drawing a ring-ended selection
 * frame at row viewIndex. Rows are painted into an off-screen bitmap and then copied to the
 * screen. scrollUp and scrollDown move the cursor, shift viewIndex and load a pixel offset. A
 * 50-interval timer halves that offset on each tick, so the frame glides into place. Every cursor
 * change runs valueChangedEvent, which also reports whether the first or last item is selected.
 * Subclasses change row height, end image and row layout by overriding getLineHight, getEnd and
 * drawLine, or a LineRenderer can be set instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core
{
    public class ScrollingItemList : Panel
    {
        /// <summary>
        /// All five events are raised from valueChangedEvent. The boundary events fire on every
        /// change, not just when the state flips.
        /// </summary>
        public event EventHandler<EventArgs> valueChanged;
        public event EventHandler<EventArgs> firstItemSelected;
        public event EventHandler<EventArgs> lastItemSelected;
        public event EventHandler<EventArgs> firstItemNotSelected;
        public event EventHandler<EventArgs> lastItemNotSelected;

        /// <summary>
        /// Light, dark and mid blue used for the stripes that make up the selection frame's top and
        /// bottom edges.
        /// </summary>
        private SolidBrush[] brushes = { new SolidBrush(Color.FromArgb(178, 214, 233)),
                                        new SolidBrush(Color.FromArgb(16, 130, 189)),
                                        new SolidBrush(Color.FromArgb(100, 174, 212))};

        /// <summary>
        /// Image for the frame's rounded ends. OnPaint splits it down the middle, drawing the left
        /// half at the left edge and the right half at the right edge.
        /// </summary>
        protected Bitmap bmpTemplate; 

        /// <summary>
        /// Off-screen bitmap, created on first paint at the control's size at that moment.
        /// </summary>
        private Bitmap bufl;
        private Timer timer;

        public interface ILineRenderer
        {           
            void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g);
        }

        /// <summary>
        /// Item buffer with its own current position. It stays null when only the font constructor
        /// is used.
        /// </summary>
        protected LinearBuffer<KeyValuePair<object, string>> lb;
        /// <summary>
        /// Screen row, from 0 to viewItems - 1, where the current item and the frame are drawn.
        /// </summary>
        protected int viewIndex;
        protected int viewItems;


        protected Font font;
        protected float maxWidth;
        protected StringFormat sf;

        protected Settings s;
        protected SolidBrush sb_black;
        protected SolidBrush sb_white;

        /// <summary>
        /// Sets up shared drawing objects only. lb stays null, so a list built this way has nothing
        /// to draw or scroll.
        /// </summary>
        public ScrollingItemList(Font font)
        {            
            BackColor = Color.White;

            this.font = font;
            bmpTemplate = getEnd();

            sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            timer = new Timer();
            timer.Interval = 50;
            timer.Tick += new EventHandler(update);

            s = SettingsSingleton.getInstance();

            sb_black = new SolidBrush(Color.Black);
            sb_white = new SolidBrush(Color.White);
        }
                
        public ScrollingItemList(KeyValuePair<object, string>[] items, Font font) : this(font)
        {
            lb = new LinearBuffer<KeyValuePair<object, string>>(items);

            // A throwaway bitmap only supplies a Graphics for MeasureString. maxWidth ends as the
            // widest item text, which GetPreferedWidth uses.
            Bitmap bmpTest = new Bitmap(getLineHight(), getLineHight());
            Graphics g = Graphics.FromImage(bmpTest);
            float newWidth;

            foreach (KeyValuePair<object, string> item in items)
            {
                newWidth = g.MeasureString(item.Value, font).Width;
                if (newWidth > maxWidth)
                    maxWidth = newWidth; 
            }

            g.Dispose();            
        }

        public ScrollingItemList(KeyValuePair<object, string>[] items, Font font, StringFormat sf) : this(items, font)
        {
            this.sf = sf;
        }




        protected virtual Bitmap getEnd()
        {
            return ResourceManager.Ring;
        }

        /// <summary>
        /// Must run after the control has its final size, because viewItems stays 0 until then and
        /// nothing is drawn.
        /// </summary>
        public virtual void initialize()
        {
            float dy = getLineHight() * s.GraphicScale.Height;
            viewIndex = 0;
            // This is the number of whole rows that fit. For example, height 500 with dy 96 gives
            // (500 - 20) / 96 = 5.
            viewItems = (int)((Size.Height - Size.Height % dy) / (dy));
            this.Refresh();
           
        }

        /// <summary>
        /// Left empty because OnPaint fills the whole area from bufl, and an extra background erase
        /// would only add flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //dont remove
        }

        public virtual int getLineHight()
        {
            return 96;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int lineHight = (int)(getLineHight() * s.GraphicScale.Height);
            Rectangle rec = new Rectangle();
            if(bufl == null)
                bufl = new Bitmap(Size.Width, Size.Height);
            
            int y;
            int v;
            Graphics g = Graphics.FromImage(bufl);

            
            
            g.FillRectangle(sb_white, 0, 0, Size.Width, Size.Height);

            // Only the frame includes the animated offset. Row text is drawn at fixed row
            // positions, so the frame slides while the text has already moved.
            y = (int)(viewIndex * lineHight + offset);
            
            // Each half of the end image is scaled by GraphicScale.Width and stretched to the row
            // height.
            g.DrawImage(bmpTemplate, new Rectangle(0, y, (int)((bmpTemplate.Width / 2) * s.GraphicScale.Width), lineHight), new Rectangle(0, 0, bmpTemplate.Width/2, bmpTemplate.Height), GraphicsUnit.Pixel);
            g.DrawImage(bmpTemplate, new Rectangle(Size.Width - (int)((bmpTemplate.Width / 2) * s.GraphicScale.Width), y, (int)((bmpTemplate.Width / 2) * s.GraphicScale.Width), lineHight), new Rectangle(bmpTemplate.Width / 2, 0, bmpTemplate.Width / 2, bmpTemplate.Height), GraphicsUnit.Pixel);

            // The stripes start half a row in from each side, so they meet the round end images.
            rec.X = lineHight/2;
            rec.Y = y;

            rec.Width = Size.Width - lineHight; 
            rec.Height = 1;
            g.FillRegion(brushes[0], new Region(rec));
            rec.Y = y + 1;
            rec.Height = 4;
            g.FillRegion(brushes[1], new Region(rec));
            rec.Y = y + 5;
            rec.Height = 1;
            g.FillRegion(brushes[2], new Region(rec));

            rec.Y = y + lineHight - 6;
            g.FillRegion(brushes[2], new Region(rec));
            rec.Y = y + lineHight - 5;
            rec.Height = 4;            
            g.FillRegion(brushes[1], new Region(rec));
            rec.Y = y + lineHight - 1;
            rec.Height = 1;
            g.FillRegion(brushes[0], new Region(rec));   

            rec.X = 0;
            rec.Width = Size.Width;
            rec.Height = lineHight;

            // Row v shows item CurrentIndex - viewIndex + v, which puts the current item at row
            // viewIndex. For example, current 7, viewIndex 2 and five rows show items 5 to 9.
            for (v = 0; v < viewItems; v++)
            {                
                rec.Y = v * lineHight;
                drawLine(
                    lb,
                    lb.CurrentIndex - viewIndex + v,
                    rec,
                    g
                );
            }
            g.Dispose();
            e.Graphics.DrawImage(bufl, 0, 0);
        }

        /// <summary>
        /// Indexes can fall before or after the list, and the default path skips them. A
        /// LineRenderer is handed the raw index and has to range-check it itself.
        /// </summary>
        protected virtual void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g)
        {            
            if (LineRenderer == null)            
            {
                if (line < 0 || line > lb.asList().Count() - 1)
                    return;
                g.DrawString(lb.asList().ElementAt(line).Value, font, sb_black, lineBox, sf);
            }
            else
                LineRenderer.drawLine(lb, line, lineBox, g);
        }



        /// <summary>
        /// Fields are set to null after disposal, and a forced collection runs once base disposal
        /// is done.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            bmpTemplate.Dispose();
            bmpTemplate = null;

            if (bufl != null)
                bufl.Dispose();

            sf.Dispose();
            sf = null;

            sb_black.Dispose();
            sb_black = null;

            sb_white.Dispose();
            sb_white = null;
         
            timer.Dispose();
            timer = null;
            base.Dispose(disposing);

            GC.Collect();
        }

        public bool hasPrev {
            get {
                return lb.hasPrev();
            }
        }

        public bool hasNext
        {
            get
            {
                return lb.hasNext();
            }
        }

        

        /// <summary>
        /// Pixel distance the frame still has to travel. Scroll calls add one row height, and
        /// update halves it back to 0.
        /// </summary>
        float offset;
        /// <summary>
        /// At the top row viewIndex stays 0 while the cursor still moves back. The list content
        /// shifts instead, and the frame still animates in from one row below.
        /// </summary>
        public void scrollUp()
        {
            if (lb.hasPrev())
            {
                lb.prev();
                if (viewIndex > 0)
                    viewIndex--;
                offset += (int)(getLineHight() * SettingsSingleton.getInstance().GraphicScale.Height);
                timer.Enabled = true;
                valueChangedEvent();
            }
        }

        /// <summary>
        /// Mirror of scrollUp: viewIndex stops at the bottom row, and the offset is loaded negative
        /// so the frame comes in from above.
        /// </summary>
        public void scrollDown()
        {
            if (lb.hasNext())
            {
                lb.next();
                if (viewIndex < viewItems - 1)
                    viewIndex++;
                offset -= (int)(getLineHight() * SettingsSingleton.getInstance().GraphicScale.Height);
                timer.Enabled = true;
                valueChangedEvent();
            }
        }

        /// <summary>
        /// Halves the remaining offset on each tick, snapping to 0 and stopping the timer once half
        /// drops below 3. A 96 offset runs 48, 24, 12, 6, 3, 0.
        /// </summary>
        private void update(Object sender, EventArgs ea)
        {
            float sim;
            sim = Math.Abs(offset) / 2;
            if (sim < 3)
            {                
                sim = 0;
                timer.Enabled = false;
                offset = 0;
            }
            else
            {
                offset += offset > 0 ? -sim : sim;
            }
            Refresh();
        }

        public float MaxWidth
        {
            get
            {
                return maxWidth;
            }
            set
            {
                maxWidth = value;
            }
        }

        /// <summary>
        /// Widest text plus the full end-image width, so both half ends fit beside it.
        /// </summary>
        public virtual int GetPreferedWidth()
        {
            return (int)(maxWidth + bmpTemplate.Width * SettingsSingleton.getInstance().GraphicScale.Width);
        }

        /// <summary>
        /// The setter places the frame so that the view stays filled. When the list is shorter than
        /// the view, the item sits on its own row. When it lies within the last viewItems items,
        /// the list end sits on the bottom row. Otherwise it goes to the top. It doesn't repaint.
        /// </summary>
        public KeyValuePair<object, string> Current
        {
            get 
            {
                return lb.Current;
            }
            set
            {
                lb.Current = value;
                viewIndex = 0;
                if (lb.asList().Count < viewItems)
                    viewIndex = lb.CurrentIndex;
                else
                    if (lb.asList().Count - (1 + lb.CurrentIndex) < viewItems)
                        viewIndex = Math.Abs(lb.asList().Count - (1 + lb.CurrentIndex) - (viewItems - 1));
                valueChangedEvent();
            }
        }

        /// <summary>
        /// Returns the buffer's list as asList gives it, so callers read the items the control
        /// paints.
        /// </summary>
        public List<KeyValuePair<object, string>> Items {
            get
            {
                return lb.asList();
            }
        }

        public void Update(KeyValuePair<object, string> org, KeyValuePair<object, string> newValue)
        {
            lb.update(org, newValue);
            Invalidate();
        }

        /// <summary>
        /// Raises valueChanged, then exactly one of each boundary pair. A one-item list reports
        /// both first and last as selected.
        /// </summary>
        public void valueChangedEvent()
        {
            if (valueChanged != null)
            {
                EventArgs e = new EventArgs();
                valueChanged(this, e);
            }

            if (!lb.hasPrev())
                firstItemSelectedEvent();

            if (!lb.hasNext())
                lastItemSelectedEvent();

            if (lb.hasPrev())
                firstItemNotSelectedEvent();

            if (lb.hasNext())
                lastItemNotSelectedEvent();

        }

       public void firstItemSelectedEvent()
        {
            if (firstItemSelected != null)
            {
                EventArgs e = new EventArgs();
                firstItemSelected(this, e);
            }
        }

        public void firstItemNotSelectedEvent()
        {
            if (firstItemNotSelected != null)
            {
                EventArgs e = new EventArgs();
                firstItemNotSelected(this, e);
            }
        }

        public void lastItemSelectedEvent()
        {
            if (lastItemSelected != null)
            {
                EventArgs e = new EventArgs();
                lastItemSelected(this, e);
            }
        }

        public void lastItemNotSelectedEvent()
        {
            if (lastItemNotSelected != null)
            {
                EventArgs e = new EventArgs();
                lastItemNotSelected(this, e);
            }
        }

        /// <summary>
        /// Unlike the Current setter, this one repaints.
        /// </summary>
        public int ViewIndex
        {
            get
            {
                return viewIndex;
            }
            set
            {
                viewIndex = value;
                Invalidate();
            }
        }

        /// <summary>
        /// When set, it replaces the base drawLine and ScrollingMiniTable row drawing.
        /// </summary>
        public ILineRenderer LineRenderer
        {
            set;
            get;
        }
    }

    /// <summary>
    /// Draws items as ';'-separated rows: field 1 on the left and field 2 on the right. The last
    /// item is drawn whole and centred, and LineRenderer is ignored.
    /// </summary>
    class ScrollingTable : ScrollingItemList
    {
        private SolidBrush sb_gray = new SolidBrush(Color.Gray);
        public ScrollingTable(KeyValuePair<object, string>[] items, Font font)
            : base(items, font)
        {

        }

        protected override void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g)
        {
            if (line > lb.asList().Count() - 1)
                return;
            lineBox.X = lineBox.X + (int)(20 * SettingsSingleton.getInstance().GraphicScale.Width);
            lineBox.Width = lineBox.Width - (int)(40 * SettingsSingleton.getInstance().GraphicScale.Width);
            
            KeyValuePair<object, string> item = lb.asList()[line];

            // Every item except the last needs at least three ';'-separated fields, or the Split
            // index throws.
            if (line < lb.asList().Count() - 1)
            {
                StringFormat sf1 = new StringFormat();
                sf1.Alignment = StringAlignment.Near;
                sf1.LineAlignment = StringAlignment.Center;
                g.DrawString(item.Value.Split(new char[] { ';' })[1], font, sb_black, lineBox, sf1);

                sf1.Alignment = StringAlignment.Far;
                g.DrawString(item.Value.Split(new char[] { ';' })[2], font, sb_black, lineBox, sf1);
            }
            else
            {
                StringFormat centerSf = new StringFormat();
                centerSf.Alignment = StringAlignment.Center;
                centerSf.LineAlignment = StringAlignment.Center;
                g.DrawString(item.Value, font, sb_black, lineBox, centerSf);
            }
        }
    }

    /// <summary>
    /// Shows field 1 of each row centred, black when field 0 is "Y" and gray otherwise.
    /// </summary>
    class ScrollingTableEnabledDisabledSingleItemList : ScrollingTable
    {
        private SolidBrush sb_gray = new SolidBrush(Color.Gray);
        public ScrollingTableEnabledDisabledSingleItemList(KeyValuePair<object, string>[] items, Font font)
            : base(items, font)
        {

        }

        protected override void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g)
        {
            if (line < 0 || line > lb.asList().Count() - 1)
                return;
            lineBox.X = lineBox.X + (int)(20 * SettingsSingleton.getInstance().GraphicScale.Width);
            lineBox.Width = lineBox.Width - (int)(40 * SettingsSingleton.getInstance().GraphicScale.Width);
            KeyValuePair<object, string> item = lb.asList()[line];

            if (line < lb.asList().Count() - 1)
            {
                StringFormat cs = new StringFormat();
                cs.Alignment = StringAlignment.Center ;
                cs.LineAlignment = StringAlignment.Center;
                g.DrawString(item.Value.Split(new char[] { ';' })[1], font, item.Value.Split(new char[] { ';' })[0].Equals("Y") ? sb_black : sb_gray, lineBox, cs);                
            }
            else
            {
                StringFormat centerSf = new StringFormat();
                centerSf.Alignment = StringAlignment.Center;
                centerSf.LineAlignment = StringAlignment.Center;

                g.DrawString(item.Value, font, sb_black, lineBox, centerSf);
            }
        }
    }

    /// <summary>
    /// Left label always black. The right value is black when field 0 is "Y" and gray otherwise.
    /// </summary>
    class ScrollingTableEnabledDisabledItemList : ScrollingTable
    {
        private SolidBrush sb_gray = new SolidBrush(Color.Gray);
        public ScrollingTableEnabledDisabledItemList(KeyValuePair<object, string>[] items, Font font)
            : base(items, font)
        {

        }

        protected override void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g)
        {
            if (line < 0 || line > lb.asList().Count() - 1)
                return;
            lineBox.X = lineBox.X + (int)(20 * SettingsSingleton.getInstance().GraphicScale.Width);
            lineBox.Width = lineBox.Width - (int)(40 * SettingsSingleton.getInstance().GraphicScale.Width);
            KeyValuePair<object, string> item = lb.asList()[line];

            if (line < lb.asList().Count() - 1)
            {
                StringFormat sf1 = new StringFormat();
                sf1.Alignment = StringAlignment.Near;
                sf1.LineAlignment = StringAlignment.Center;
                g.DrawString(item.Value.Split(new char[] { ';' })[1], font, sb_black, lineBox, sf1);

                sf1.Alignment = StringAlignment.Far;
                g.DrawString(item.Value.Split(new char[] { ';' })[2], font, item.Value.Split(new char[] { ';' })[0].Equals("Y") ? sb_black : sb_gray, lineBox, sf1);
            }
            else
            {
                StringFormat centerSf = new StringFormat();
                centerSf.Alignment = StringAlignment.Center;
                centerSf.LineAlignment = StringAlignment.Center;
                g.DrawString(item.Value, font, sb_black, lineBox, centerSf);
            }
        }
    }

    /// <summary>
    /// Smaller rows of 50 and a smaller end image. Every item, including the last, is drawn split
    /// left and right, so each needs three fields.
    /// </summary>
    class ScrollingMiniTable : ScrollingItemList
    {
        private SolidBrush sb_gray = new SolidBrush(Color.Gray);
        public ScrollingMiniTable(KeyValuePair<object, string>[] items, Font font)
            : base(items, font)
        {

        }

        public override int getLineHight()
        {
            return 50;
        }

        protected override Bitmap getEnd()
        {
            return ResourceManager.RingSmall;
        }

        /// <summary>
        /// A set LineRenderer takes over completely, with no inset and no range check here.
        /// </summary>
        protected override void drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g)
        {
            if (LineRenderer != null)
            {
                LineRenderer.drawLine(lb, line, lineBox, g);
                return;
            }

            if (line > lb.asList().Count() - 1)
                return;
            lineBox.X = lineBox.X + (int)(20 * SettingsSingleton.getInstance().GraphicScale.Width);
            lineBox.Width = lineBox.Width - (int)(40 * SettingsSingleton.getInstance().GraphicScale.Width);
            KeyValuePair<object, string> item = lb.asList()[line];

            if (line < lb.asList().Count())
            {
                StringFormat sf1 = new StringFormat();
                sf1.Alignment = StringAlignment.Near;
                sf1.LineAlignment = StringAlignment.Center;
                g.DrawString(item.Value.Split(new char[] { ';' })[1], font, sb_black, lineBox, sf1);
                sf1.Alignment = StringAlignment.Far;
                g.DrawString(item.Value.Split(new char[] { ';' })[2], font, sb_black, lineBox, sf1);
            }
        }
    }
}
