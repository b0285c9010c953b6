/*
 * Presents a measured cable as text-style markers instead of a trace curve. paint draws a
 * horizontal midline and marks each transformer, the cable end and, when enabled, the fault cursor
 * with a ring, a connector line and a colored caption box giving its distance from the zero point.
 * Setting the cursor or cable end position starts a 50 ms timer whose tick raises the changes
 * event, so a burst of updates is reported by one event. Inside paint, positions go into an
 * ElementContainer kept sorted by position. drawElement turns each position into queued draw
 * objects, and drawObjects sorts them and draws them on an off-screen bitmap that is then copied
 * to the target. Several ITracePlotter members return fixed values or do nothing, since this view
 * cannot zoom, has no second cursor and no movable markers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using etray_analyze;
using Settings = etray_core.SettingsSingleton;
using Util = etray_core.Util;
using Const = etray_core.Const;

namespace etray_core {
    public class TextTracePlotter : ITracePlotter, IDisposable {

        /// <summary>
        /// Connector from the center of an element's ring on the midline toward its caption box,
        /// drawn 2 pixels wide in the element's color.
        /// </summary>
        private class LineToDraw {
            public Point start, end;
            public Pen pen;
        }

        /// <summary>
        /// Caption box: the rectangle is filled with solidBrushLabel, then text is drawn inside it
        /// with solidBrsuhText, font and stringFormat.
        /// </summary>
        private class LabelToDraw {
            public Rectangle rectangle;
            public SolidBrush solidBrushLabel;
            public string text;
            public SolidBrush solidBrsuhText;
            public StringFormat stringFormat;
            public Font font;
        }

        /// <summary>
        /// Ring of 10 by 10 pixels that marks an element's position on the midline.
        /// </summary>
        public class CircleToDraw {
            public Rectangle rectangle;
            public Pen pen;
        }

        /// <summary>
        /// Orders queued objects as lines first, labels second and rings last, so each label covers
        /// the part of its connector that runs into it and rings stay on top. Objects of the same
        /// kind compare equal, and List.Sort keeps no fixed order among them.
        /// </summary>
        private class Sorter : IComparer<object> {
            public int Compare(object x, object y) {
                if (x is LineToDraw && y is LineToDraw)
                    return 0;
                else if (x is LineToDraw && !(y is LineToDraw))
                    return -1;
                else if (x is LabelToDraw && y is LabelToDraw)
                    return 0;
                else if (x is LabelToDraw && y is LineToDraw)
                    return 1;
                else if (x is LabelToDraw && y is CircleToDraw)
                    return -1;
                else if (x is CircleToDraw && y is CircleToDraw)
                    return 0;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Draw queue for one paint: cleared before the elements are processed, filled by
        /// drawElement, then sorted and drawn by drawObjects.
        /// </summary>
        private List<object> objectsToDraw = new List<object>();
        /// <summary>
        /// Delays the change notification. A WinForms timer ticks on the UI thread, and setting
        /// Enabled to true while it already runs does not restart it, so changes made before the
        /// tick are reported by that one tick.
        /// </summary>
        System.Windows.Forms.Timer timer;

        double cursorOnePos;
        double cableEnd;

        /// <summary>
        /// Subscribers of the changes event; add and remove lock on this instance, while
        /// changeEvent reads it without a lock.
        /// </summary>
        EventHandler<EventArgs> nn;

        /// <summary>
        /// Places caption boxes; a new one is created on every paint for the current Size, and the
        /// PlotterSettings setter resets it only after a paint has created it.
        /// </summary>
        CaptionFalgCalculatorTextView cfc;

        private GraphicalTracePlotter.ViewPos viewPos = new GraphicalTracePlotter.ViewPos();

        public TextTracePlotter() {
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            // Each tick runs update, which switches the timer off and notifies listeners.
            timer.Tick += (sender, ea) => update(sender, ea);
        }

        private void update(Object sender, EventArgs ea) {
            // Disabling first makes each tick a one-shot; the next position change starts a new 50
            // ms wait.
            timer.Enabled = false;
            changeEvent();
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops and drops the timer. The CursorOnePos, CableEnd and CableEndForce setters use the
        /// timer, so they must not be called after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (timer != null) {
                this.timer.Enabled = false;
                timer = null;
            }
        }

        /// <summary>
        /// Setting a position also turns the first cursor on, so paint will mark a fault there, and
        /// schedules a change event through the timer.
        /// </summary>
        public double CursorOnePos {
            get { return cursorOnePos; }
            set {
                this.CursorOneEnabled = true;
                cursorOnePos = value;
                timer.Enabled = true;
            }
        }

        public bool ICEMode { get; set; }

        public bool CursorOneEnabled { get; set; }

        public double CursorOneForce {
            set { this.CursorOnePos = value; }
        }

        public string BackgroundMsg { get; set; }

        public etray_analyze.CableEnd CableEndTyp {
            get;
            set;
        }

        public double FaultAtPos { get; set; }

        public bool FaultEnabled { get; set; }

        /// <summary>
        /// Position of the cable end in trace time; paint always adds a cable end marker here, and
        /// setting it schedules a change event.
        /// </summary>
        public double CableEnd {
            get {
                return cableEnd;
            }
            set {
                cableEnd = value;
                timer.Enabled = true;

            }
        }

        public bool CableEndEnabled {
            get { return false; }
            set  { }
        }

        public double CableEndForce {
            set {
                this.CableEnd = value;
                timer.Enabled = true;
            }
        }

        public bool CableEndMoving {
            get { return false; }
            set { }
        }

        public bool ChangeRateFactor {
            get { return false; }
            set { }
        }

        public event EventHandler<EventArgs> changes {
            add {
                lock (this) { this.nn += value; }
            }
            remove {
                lock (this) { this.nn -= value; }
            }
        }

        /// <summary>
        /// Maps a trace time to a buffer index by the ratio TdrRangeSize / MAX_TIME_FOR_BUF. With a
        /// range size of 1000 and a maximum of 100, time 25 gives index 250; convertBufIdxInTime is
        /// the inverse.
        /// </summary>
        public double convertTimeInBufIdx(double time) {
            return (Settings.getInstance().TdrRangeSize * time / Settings.getInstance().MAX_TIME_FOR_BUF);
        }

        public double convertBufIdxInTime(double bufIdx) {
            return (Settings.getInstance().MAX_TIME_FOR_BUF * bufIdx)
                / Settings.getInstance().TdrRangeSize;
        }

        /// <summary>
        /// Time spanned by the pixel width: the view width in buffer indexes is first turned into
        /// the time it covers, then scaled by widthPixel / Size.Width. With a view width of 500,
        /// range size 1000 and maximum 100 the view covers 50, so 25 of 250 pixels is 5.
        /// </summary>
        public double convertPixelInTime(int widthPixel) {
            double timePerLine = ((double)ViewPos1.Width * Settings.getInstance().MAX_TIME_FOR_BUF)
                        / (Settings.getInstance().TdrRangeSize);
            return timePerLine * widthPixel / this.Size.Width;
        }

        /// <summary>
        /// Inverse of convertPixelInTime, truncated to int: with the same numbers, time 5 gives 250
        /// * 5 / 50 = 25 pixels. paint uses it to place each marker's ring.
        /// </summary>
        public int convertTimeInPixel(double time) {
            return (int)(Size.Width * time / convertBufIdxInTime(ViewPos1.Width));
        }

        public bool CursorOneMoving {
            get { return false; }
            set { }
        }

        public bool CursorTwoEnabled {
            get { return false; }
            set { }
        }
        public double CursorTwoForce { set { } }

        public double CursorTwoPos { get { return 1; } set { } }

        /// <summary>
        /// Raises changes with this plotter as sender; does nothing while no one has subscribed.
        /// </summary>
        private void changeEvent() {
            if (nn != null)
                nn(this, new EventArgs());
        }

        public GraphicalTracePlotter.DrawMode DrawMode1 {
            get { return GraphicalTracePlotter.DrawMode.DRAW_WITH_ONE_LAYER; }
            set { }
        }

        public void generateTraceAsPicture(Stream outputStream,
            ImageFormat format) {
        }

        public LengthConverter LengthConverter {
            get;
            set;
        }

        public void liveTraceDataChanged() {
        }

        public void movePos(int direction, GraphicalTracePlotter.Cursor cursor) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the whole picture on a bitmap of Size and copies it to g at the origin, so Size
        /// must have a positive width and height.
        /// </summary>
        public void paint(Graphics g, bool firstOne) {
            Bitmap image = new Bitmap(this.Size.Width, this.Size.Height);
            Graphics graph = Graphics.FromImage(image);
            cfc = new CaptionFalgCalculatorTextView(Size);

            ElementContainer container = new ElementContainer();
            // Transformers are taken only when the trace container holds a non-empty list; each
            // keeps its position and likelihood.
            if (TraceContainer != null && TraceContainer.TransformerList != null && TraceContainer.TransformerList.Count > 0) {
                foreach (Util.TransformerData data in TraceContainer.TransformerList) {
                    container.Add(new Element(ElementTyp.TRANSFORMER, data.Position, data.LikelyHood));
                }
            }
            // The cable end and the fault are added with likelihood 100, the fault only while the
            // first cursor is enabled.
            container.Add(new Element(ElementTyp.CABLEEND, this.CableEnd, 100));
            if (this.CursorOneEnabled) {
                container.Add(new Element(ElementTyp.FAULT, this.CursorOnePos, 100));
            }

            // Both the bitmap and the graphics are disposed when the block ends, after the bitmap
            // has been copied to g.
            using (image)
            using (graph) {
                graph.FillRectangle(Const.SolidBrush.Background, new Rectangle(0, 0, image.Width, image.Height));
                using (Pen pen = new Pen(Color.Magenta, 3f)) {
                    graph.DrawLine(pen, 0, Size.Height / 2, Size.Width, Size.Height / 2);
                }
                // Transformer captions are numbered from 1 in the order drawElement receives them,
                // which is ascending position because the container sorts on each Add.
                int idxTransformer = 1;
                objectsToDraw.Clear();
                foreach (Element element in container) {
                    drawElement(graph, element, ref idxTransformer);
                }
                drawObjects(graph, objectsToDraw);
                // draw onto the screen
                g.DrawImage(image, 0, 0);
            }
        }

        /// <summary>
        /// Queues a ring, a connector and a caption box for one element. Captions show distances
        /// relative to ZeroPointPos, formatted by LengthConverter, which must therefore be set
        /// before painting.
        /// </summary>
        private void drawElement(Graphics g, Element element, ref int idxTra) {
            Pen pen = null;
            string caption = "";
            ElementTyp typ = element.Typ;
            switch (typ) {
                case ElementTyp.TRANSFORMER:
                    // The format is the translated text followed by " {1}", so the distance always
                    // follows the text. The running number fills {0} only if the translation
                    // contains it, and idxTra advances only for transformers.
                    caption = String.Format(Settings.getInstance().Translator.getTranslation("Locate.TracePlotter.CaptionFlag.Transformer") + " {1}", idxTra++, LengthConverter.valueToString(element.Pos - this.ZeroPointPos));
                    // Ring color depends on the likelihood, truncated to int for
                    // Const.Color.TransformerColor.
                    pen = new Pen(Const.Color.TransformerColor((int)element.LikleyHood), 10f);
                    break;
                case ElementTyp.CABLEEND:
                    string key = null;
                    // CableEndTyp values other than NoCable, Open and Short leave key null, and
                    // the caption is then the distance alone.
                    switch (this.CableEndTyp) {
                        case etray_analyze.CableEnd.NoCable:
                            key = "Locate.TracePlotter.CaptionFlag.CableEnd.Unknown";
                            break;
                        case etray_analyze.CableEnd.Open:
                            key = "Locate.TracePlotter.CaptionFlag.CableEnd.Open";
                            break;
                        case etray_analyze.CableEnd.Short:
                            key = "Locate.TracePlotter.CaptionFlag.CableEnd.Short";
                            break;
                    }
                    caption = String.Format(key == null ? "{0}" : Settings.getInstance().Translator.getTranslation(key), LengthConverter.valueToString(CableEnd - ZeroPointPos));
                    pen = new Pen(Const.SolidBrush.CableEnd.Color, 10f);
                    break;
                case ElementTyp.FAULT:
                    caption = String.Format(Settings.getInstance().Translator.getTranslation("Locate.TracePlotter.CaptionFlag.FaultAt"), LengthConverter.valueToString(element.Pos - this.ZeroPointPos));
                    pen = new Pen(Const.SolidBrush.Fault.Color, 10f);

                    break;
            }
            CircleToDraw circleToDraw = new CircleToDraw();
            circleToDraw.pen = pen;
            // The ring's left edge sits at the element's pixel and the ring is centered vertically
            // on the midline; the connector below uses X + 5, the ring's center.
            circleToDraw.rectangle = new Rectangle(convertTimeInPixel(element.Pos), Size.Height / 2 - 5, 10, 10);
            objectsToDraw.Add(circleToDraw);

            SizeF sizeF = g.MeasureString(caption, Settings.getInstance().getMiniFont);
            int x = 0, y = 0;
            // cfc returns the caption box's top-left corner in x and y, given the measured text
            // size, the element's pixel and its type.
            cfc.nextCaptionFlag(0, convertTimeInPixel(element.Pos), (int)sizeF.Width, (int)sizeF.Height, out x, out y, element.Typ, 136);

            LineToDraw ltd = new LineToDraw();
            ltd.pen = new Pen(pen.Color, 2f);
            ltd.start = new Point(circleToDraw.rectangle.X + 5, Size.Height / 2);
            // For a box below the midline the connector ends at its lower edge y + height,
            // otherwise at its top y. Either way it ends inside the box, and because labels are
            // drawn after lines the box hides that end, so the line appears to touch the box's
            // near edge.
            ltd.end = new Point(circleToDraw.rectangle.X + 5, y > Size.Height / 2 ? y + (int)sizeF.Height : y);
            objectsToDraw.Add(ltd);

            LabelToDraw ltdw = new LabelToDraw();
            // The box is 5 pixels wider than the measured text; the text is vertically centered
            // and left-aligned inside it.
            ltdw.rectangle = new Rectangle(x, y, (int)sizeF.Width + 5, (int)sizeF.Height);
            ltdw.solidBrushLabel = new SolidBrush(pen.Color);
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Near;
            ltdw.stringFormat = sf;
            ltdw.solidBrsuhText = Const.SolidBrush.CaptionText;
            ltdw.text = caption;
            ltdw.font = Settings.getInstance().getMiniFont;
            objectsToDraw.Add(ltdw);
        }

        /// <summary>
        /// Sorts the queue in place with Sorter, then draws each object by its kind.
        /// </summary>
        private void drawObjects(Graphics g, List<object> objectsToDraw) {
            Sorter sorter = new Sorter();
            objectsToDraw.Sort(sorter);
            foreach (object o in objectsToDraw) {
                if (o is LineToDraw) {
                    LineToDraw ltd = (LineToDraw)o;
                    g.DrawLine(ltd.pen, ltd.start.X, ltd.start.Y, ltd.end.X, ltd.end.Y);
                } else if (o is LabelToDraw) {
                    LabelToDraw ltdw = (LabelToDraw)o;
                    g.FillRectangle(ltdw.solidBrushLabel, ltdw.rectangle);
                    g.DrawString(ltdw.text, ltdw.font, ltdw.solidBrsuhText, ltdw.rectangle, ltdw.stringFormat);
                } else if (o is CircleToDraw) {
                    CircleToDraw ctd = (CircleToDraw)o;
                    g.DrawEllipse(ctd.pen, ctd.rectangle);
                }
            }
        }

        /// <summary>
        /// One marker to draw: its kind, its position in trace time, and a likelihood stored as a
        /// double though given as an int.
        /// </summary>
        public class Element {

            public Element(ElementTyp typ, double pos, int likleyhood) {
                Typ = typ;
                Pos = pos;
                LikleyHood = likleyhood;
            }

            public ElementTyp Typ { get; set; }
            public double Pos { get; set; }
            public double LikleyHood { get; set; }
        }

        /// <summary>
        /// Element list kept in ascending Pos order; the inner list is created on the first Add.
        /// </summary>
        public class ElementContainer : IList<Element> {

            private List<Element> list;

            /// <summary>
            /// Re-sorts the whole list after every Add, so paint enumerates elements left to right;
            /// elements at equal positions may appear in any order.
            /// </summary>
            public void Add(Element elm) {
                if (list == null) {
                    list = new List<Element>();
                }
                list.Add(elm);
                list.Sort(new ElementComparer());
            }

            private class ElementComparer : IComparer<Element> {
                public int Compare(Element x, Element y) {
                    if (x.Pos < y.Pos) {
                        return -1;
                    } else if (x.Pos > y.Pos) {
                        return 1;
                    } else {
                        return 0;
                    }
                }
            }

            public int IndexOf(Element item) {
                return list.IndexOf(item);
            }

            public void Insert(int index, Element item) {
                throw new NotImplementedException();
            }

            public void RemoveAt(int index) {
                throw new NotImplementedException();
            }

            public Element this[int index] {
                get {
                    return list[index];
                }
                set {
                    list[index] = value;
                }
            }

            public void Clear() {
                list.Clear();
            }

            public bool Contains(Element item) {
                return list.Contains(item);
            }

            public void CopyTo(Element[] array, int arrayIndex) {
                throw new NotImplementedException();
            }

            public int Count {
                get { return list.Count; }
            }

            public bool IsReadOnly {
                get { throw new NotImplementedException(); }
            }

            public bool Remove(Element item) {
                throw new NotImplementedException();
            }

            public System.Collections.Generic.IEnumerator<Element> GetEnumerator() {
                return list.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return list.GetEnumerator();
            }
        }

        /// <summary>
        /// Snapshot of the view state for storing or restoring. The getter reads LengthConverter
        /// without a null check, so a converter must be assigned before it is read.
        /// </summary>
        public GraphicalTracePlotter.Setup PlotterSettings {
            get {
                return new GraphicalTracePlotter.Setup() {
                    ZoomFactor = this.ZoomFactor,
                    ViewPos = this.ViewPos1.clone(),
                    CursorOnePos = CursorOnePos,
                    CursorOneEnabled = CursorOneEnabled,
                    CursorTwoPos = CursorTwoPos,
                    CursorTwoEnabled = CursorTwoEnabled,
                    CableEndPos = this.CableEnd,
                    CableEndTyp = this.CableEndTyp,
                    ZeroPointPos = this.ZeroPointPos,
                    ZeroPointEnabled = ZeroPointEnabled,
                    MeasuringUnit = this.LengthConverter.MeasuringUnit,
                    RateUnit = LengthConverter.RateFactor,
                    RateFactor = LengthConverter.RateFactorValue
                };
            }
            set {
                if (value == null)
                    return;
                this.ViewPos1 = value.ViewPos;
                // The field is set directly, so unlike the CursorOnePos setter this neither forces
                // the cursor on nor starts the timer; the enabled flag comes from the setup
                // instead.
                this.cursorOnePos = value.CursorOnePos;
                this.CursorOneEnabled = value.CursorOneEnabled;
                this.CursorTwoEnabled = value.CursorTwoEnabled;
                this.ZeroPointEnabled = value.ZeroPointEnabled;
                this.ZeroPointPos = value.ZeroPointPos;
                this.ZoomFactor = value.ZoomFactor;
                this.CursorTwoEnabled = value.CursorTwoEnabled;
                // Going through CableEndForce starts the timer, so listeners get the immediate
                // change event below and a second one about 50 ms later.
                this.CableEndForce = value.CableEndPos;
                this.CableEndTyp = value.CableEndTyp;
                this.CableEndEnabled = value.CableEndPos != 0 ? true : false;
                if (LengthConverter != null) {
                    this.LengthConverter.MeasuringUnit = value.MeasuringUnit;
                    this.LengthConverter.RateFactor = value.RateUnit;
                    this.LengthConverter.RateFactorValue = value.RateFactor;
                }
                // The caption placer exists only after the first paint, so before that there is
                // nothing to reset.
                if (cfc != null) {
                    cfc.reset(5);
                }
                changeEvent();
            }
        }
        public void reset() {
        }

        public void Resize() {
        }

        public void setPictureBox(TracePlotterPictureBox pb) {
        }

        public void setZoomFactorWithoutChangeEvent(double value) {
        }

        public Size Size { get; set; }

        public void TraceBufferUpdated(bool all) {
            changeEvent();
        }

        public double Value { get; set; }

        /// <summary>
        /// The text view always covers the whole buffer, from 0 to MAX_TIME_FOR_BUF, whatever
        /// ViewPos1 holds.
        /// </summary>
        public double viewEndAtTime() {
            return Settings.getInstance().MAX_TIME_FOR_BUF;
        }

        public GraphicalTracePlotter.ViewPos ViewPos1 {
            get {
                return viewPos;
            }
            set {
                viewPos = value;
            }
        }

        public double viewStartAtTime() {
            return 0;
        }

        public bool Visible { get; set; }

        public bool ZeroPointEnabled {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Plain alias of ZeroPointPos; unlike CursorOneForce and CableEndForce it schedules no
        /// change event.
        /// </summary>
        public double ZeroPointForce {
            get { return ZeroPointPos; }
            set { ZeroPointPos = value; }
        }

        public bool ZeroPointMoving {
            get { return false; }
            set { }
        }

        public double ZeroPointPos { get; set; }

        public double ZoomFactor { get; set; }

        public bool ZoomInPossible {
            get { return false; }
        }

        public bool ZoomOutPossible {
            get { return false; }
        }

        public TraceContainer TraceContainer {
            get;
            set;
        }
        // The text view draws no trace, so moving or offsetting it changes nothing on screen;
        // the values are kept for callers that read them back.
        public bool TraceMoving { get; set; }

        public double TraceOffset { get; set; }

        /// <summary>
        /// The text view has no zoom limits, so the raw value is the zoom factor itself.
        /// </summary>
        public double ZoomFactorRaw {
            get { return ZoomFactor; }
            set { ZoomFactor = value; }
        }

        /// <summary>
        /// The text view maps times over the fixed full range, which a newly selected range does
        /// not change.
        /// </summary>
        public double convertTimeInBufIdxNewRange(double time) {
            return convertTimeInBufIdx(time);
        }

        /// <summary>
        /// Like the graphic plotter: above 81.92 µs the same trace time is requested again
        /// through a new range object, for the next capture.
        /// </summary>
        public void HandleVisibleRange() {
            AbstractRange actualRange = Memory.getInstance().CurrentRange;
            if (actualRange != null && actualRange.TraceTimeUSec > 81.92) {
                // The replacement range is built for the configured capture board, the extended
                // range setting and the current ICE mode.
                AbstractRange newRange = RangeFactory.createRange(
                    Settings.getInstance().UnitSettings.CaptureBoardType,
                    Settings.getInstance().UnitSettings.ExtendedRange,
                    Memory.getInstance().IsIceMode);
                newRange.requestTraceTimeUSec(actualRange.TraceTimeUSec);
                Memory.getInstance().RequestRange = newRange;
            }
        }

        /// <summary>
        /// The fault position is part of the text view, so a new fault trace redraws it.
        /// </summary>
        public void FaultTraceBufferUpdated(bool initializeLVTraces) {
            changeEvent();
        }
    }
}
