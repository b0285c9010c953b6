using System;
using System.Drawing;
using System.Windows.Forms;
using etray_analyze;

namespace etray_core
{
    /// <summary>
    /// The control that shows a trace on a screen. The drawing itself is done by an ITracePlotter
    /// (the graphic plotter, or the text plotter when the text trace view is chosen in the locate
    /// settings); this box hands it the paint surface, keeps its size in step and repaints whenever
    /// the plotter reports a change. Marker positions are times in microseconds, view positions are
    /// buffer indices, as in the plotter.
    /// </summary>
    public class TracePlotterPictureBox : PictureBox
    {
        /// <summary>
        /// The movable markers; each maps onto the plotter's marker of the same name.
        /// </summary>
        public enum Cursor { ZEROPOINT, CURSOR, CABLEEND }

        private ITracePlotter plotter;

        /// <summary>
        /// The next paint is the first one after a new setup, so the plotter starts its cursor
        /// bookkeeping afresh.
        /// </summary>
        private bool firstDraw = true;

        public TracePlotterPictureBox()
        {
            if (SettingsSingleton.getInstance().LocateSettings.TraceView == Const.TraceView.Text)
            {
                plotter = new TextTracePlotter();
            }
            else
            {
                plotter = new GraphicalTracePlotter();
            }

            plotter.setPictureBox(this);
            plotter.Size = this.Size;
            // Every change the plotter reports (moved marker, new trace data, zoom) is drawn by
            // the next paint of this box.
            plotter.changes += (sender, ea) => this.Invalidate();
            this.Resize += new EventHandler(this.TracePlotterPictureBox_Resize);
            this.BackColor = Color.White;
        }

        #region size and painting

        /// <summary>
        /// Hands the new size to the plotter, which drops its drawing layers and rebuilds them at
        /// the next paint.
        /// </summary>
        public void TracePlotterPictureBox_Resize(object sender, EventArgs e)
        {
            plotter.Size = this.Size;
            plotter.Resize();
            firstDraw = true;
            this.Invalidate();
        }

        public void setSize(Size size)
        {
            if (this.Size != size)
            {
                // Setting Size raises Resize, which passes the size on to the plotter.
                this.Size = size;
            }
            else
            {
                TracePlotterPictureBox_Resize(this, EventArgs.Empty);
            }
        }

        public bool FirstDraw
        {
            get { return firstDraw; }
            set
            {
                firstDraw = value;
                if (value)
                {
                    this.Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Without a trace container there is nothing the plotter could draw.
            if (plotter.TraceContainer != null && this.Width > 0 && this.Height > 0)
            {
                plotter.paint(pe.Graphics, firstDraw);
                firstDraw = false;
            }
            base.OnPaint(pe);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // The plotter paints its own background (and keeps it in layers between paints), so
            // the box only clears itself while there is no trace to draw; erasing on every update
            // would make the trace flicker.
            if (plotter.TraceContainer == null)
            {
                base.OnPaintBackground(pevent);
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            plotter.Visible = this.Visible;
            base.OnVisibleChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && plotter != null)
            {
                plotter.Dispose();
                plotter = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region trace data

        public TraceContainer TraceContainer
        {
            get { return plotter.TraceContainer; }
            set { plotter.TraceContainer = value; }
        }

        /// <summary>
        /// all = true redraws every trace (background included), otherwise only the live trace.
        /// </summary>
        public void TraceBufferUpdated(bool all)
        {
            plotter.TraceBufferUpdated(all);
        }

        /// <summary>
        /// The live trace has new samples; the static content stays as drawn.
        /// </summary>
        public void TraceBufferUpdated()
        {
            plotter.TraceBufferUpdated(false);
        }

        public void FaultTraceBufferUpdated(bool initializeLVTraces)
        {
            plotter.FaultTraceBufferUpdated(initializeLVTraces);
        }

        public void HandleVisibleRange()
        {
            plotter.HandleVisibleRange();
        }

        /// <summary>
        /// Shifts the primary trace vertically by the given counts (positive counts move it up;
        /// screen Y grows downwards) and redraws it.
        /// </summary>
        public void moveTraceY(int counts)
        {
            if (plotter.TraceContainer == null || plotter.TraceContainer.PrimaryWellTrace == null)
            {
                return;
            }
            plotter.TraceContainer.PrimaryWellTrace.VerticalOffset -= counts;
            plotter.TraceBufferUpdated(true);
        }

        public string BackgroundMsg
        {
            get { return plotter.BackgroundMsg; }
            set
            {
                plotter.BackgroundMsg = value;
                plotter.TraceBufferUpdated(true);
            }
        }

        public GraphicalTracePlotter.DrawMode DrawMode
        {
            get { return plotter.DrawMode1; }
            set { plotter.DrawMode1 = value; }
        }

        public GraphicalTracePlotter.Setup PlotterSettings
        {
            get { return plotter.PlotterSettings; }
            set { plotter.PlotterSettings = value; }
        }

        public LengthConverter LengthConverter
        {
            get { return plotter.LengthConverter; }
            set { plotter.LengthConverter = value; }
        }

        public bool ICEMode
        {
            get { return plotter.ICEMode; }
            set { plotter.ICEMode = value; }
        }

        public bool ChangeRateFactor
        {
            get { return plotter.ChangeRateFactor; }
            set { plotter.ChangeRateFactor = value; }
        }

        public bool TraceMoving
        {
            get { return plotter.TraceMoving; }
            set { plotter.TraceMoving = value; }
        }

        public double TraceOffset
        {
            get { return plotter.TraceOffset; }
            set { plotter.TraceOffset = value; }
        }

        #endregion

        #region view and zoom

        public GraphicalTracePlotter.ViewPos ViewPos
        {
            get { return plotter.ViewPos1; }
            set { plotter.ViewPos1 = value; }
        }

        public double ZoomFactor
        {
            get { return plotter.ZoomFactor; }
            set { plotter.ZoomFactor = value; }
        }

        public bool ZoomInPossible
        {
            get { return plotter.ZoomInPossible; }
        }

        public bool ZoomOutPossible
        {
            get { return plotter.ZoomOutPossible; }
        }

        public void setZoomFactorWithoutChangeEvent(double requestedZoomFactor)
        {
            plotter.setZoomFactorWithoutChangeEvent(requestedZoomFactor);
        }

        /// <summary>
        /// Pans the view one step left (direction &lt; 0) or right, dragging the given marker
        /// along where it would leave the view.
        /// </summary>
        public void movePos(int direction, Cursor cursor)
        {
            plotter.movePos(direction, toPlotterCursor(cursor));
        }

        public double ViewStartAtTime()
        {
            return plotter.viewStartAtTime();
        }

        public double ViewEndAtTime()
        {
            return plotter.viewEndAtTime();
        }

        public double ConvertTimeInBufIdx(double time)
        {
            return plotter.convertTimeInBufIdx(time);
        }

        public double ConvertTimeInBufIdxNewRange(double time)
        {
            return plotter.convertTimeInBufIdxNewRange(time);
        }

        public double ConvertBufIdxInTime(double bufIdx)
        {
            return plotter.convertBufIdxInTime(bufIdx);
        }

        public double ConvertPixelInTime(int widthPixel)
        {
            return plotter.convertPixelInTime(widthPixel);
        }

        #endregion

        #region markers

        public double ZeroPointPos
        {
            get { return plotter.ZeroPointPos; }
            set { plotter.ZeroPointPos = value; }
        }

        /// <summary>
        /// Places the zero point at once, without the glide of ZeroPointPos.
        /// </summary>
        public double ZeroPointPosForce
        {
            set { plotter.ZeroPointForce = value; }
        }

        public bool ZeroPointEnabled
        {
            get { return plotter.ZeroPointEnabled; }
            set { plotter.ZeroPointEnabled = value; }
        }

        public bool ZeroPointMoving
        {
            get { return plotter.ZeroPointMoving; }
            set { plotter.ZeroPointMoving = value; }
        }

        public double CursorOnePos
        {
            get { return plotter.CursorOnePos; }
            set { plotter.CursorOnePos = value; }
        }

        public double CursorOnePosForce
        {
            set { plotter.CursorOneForce = value; }
        }

        public bool CursorOneEnabled
        {
            get { return plotter.CursorOneEnabled; }
            set { plotter.CursorOneEnabled = value; }
        }

        public bool CursorOneMoving
        {
            get { return plotter.CursorOneMoving; }
            set { plotter.CursorOneMoving = value; }
        }

        public double CursorTwoPos
        {
            get { return plotter.CursorTwoPos; }
            set { plotter.CursorTwoPos = value; }
        }

        public double CursorTwoPosForce
        {
            set { plotter.CursorTwoForce = value; }
        }

        public bool CursorTwoEnabled
        {
            get { return plotter.CursorTwoEnabled; }
            set { plotter.CursorTwoEnabled = value; }
        }

        /// <summary>
        /// The plotter keeps the cable end at or right of the zero point.
        /// </summary>
        public double CableEndPos
        {
            get { return plotter.CableEnd; }
            set { plotter.CableEnd = value; }
        }

        public double CableEndPosForce
        {
            set { plotter.CableEndForce = value; }
        }

        public bool CableEndEnabled
        {
            get { return plotter.CableEndEnabled; }
            set { plotter.CableEndEnabled = value; }
        }

        public bool CableEndMoving
        {
            get { return plotter.CableEndMoving; }
            set { plotter.CableEndMoving = value; }
        }

        public CableEnd CableEndTyp
        {
            get { return plotter.CableEndTyp; }
            set { plotter.CableEndTyp = value; }
        }

        public double FaultAtPos
        {
            get { return plotter.FaultAtPos; }
            set { plotter.FaultAtPos = value; }
        }

        public bool FaultEnabled
        {
            get { return plotter.FaultEnabled; }
            set { plotter.FaultEnabled = value; }
        }

        /// <summary>
        /// The zero point can move anywhere within the captured trace time.
        /// </summary>
        public bool ZeroPointMoveLeftPossible
        {
            get { return ZeroPointPos > 0.0; }
        }

        public bool ZeroPointMoveRightPossible
        {
            get { return ZeroPointPos < traceEndTime(); }
        }

        /// <summary>
        /// The cursors and the cable end measure from the zero point, so they never pass left of
        /// it, and they stop at the end of the captured trace time.
        /// </summary>
        public bool CursorOneMoveLeftPossible
        {
            get { return CursorOnePos > ZeroPointPos; }
        }

        public bool CursorOneMoveRightPossible
        {
            get { return CursorOnePos < traceEndTime(); }
        }

        public bool CursorTwoMoveLeftPossible
        {
            get { return CursorTwoPos > ZeroPointPos; }
        }

        public bool CursorTwoMoveRightPossible
        {
            get { return CursorTwoPos < traceEndTime(); }
        }

        public bool CableendMoveLeftPossible
        {
            get { return CableEndPos > ZeroPointPos; }
        }

        public bool CableendMoveRightPossible
        {
            get { return CableEndPos < traceEndTime(); }
        }

        #endregion

        /// <summary>
        /// Time of the last sample of the current range, in microseconds.
        /// </summary>
        private double traceEndTime()
        {
            return plotter.convertBufIdxInTime(SettingsSingleton.getInstance().TdrRangeSize);
        }

        private static GraphicalTracePlotter.Cursor toPlotterCursor(Cursor cursor)
        {
            switch (cursor)
            {
                case Cursor.ZEROPOINT:
                    return GraphicalTracePlotter.Cursor.ZEROPOINT;
                case Cursor.CABLEEND:
                    return GraphicalTracePlotter.Cursor.CABLEEND;
                default:
                    return GraphicalTracePlotter.Cursor.CURSOR;
            }
        }
    }
}
