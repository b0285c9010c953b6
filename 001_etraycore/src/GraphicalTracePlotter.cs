/*
 * Draws measured traces, marker bars, caption flags and a length scale for a movable, zoomable
 * window over a trace buffer onto a WinForms Graphics, either directly or through cached bitmap
 * layers. Nearly all state lives in the drawFlags bitmask: property setters and the *Updated
 * methods set request and state bits and raise the changes event, and paint reads the bits to pick
 * a drawing path and clears the redraw requests it has served. The visible window is ViewPos1,
 * kept in buffer-index units, and the convert* and view*AtTime helpers map between that index, the
 * time scale of Memory's CurrentRange and pixels. Each trace is resampled to one point per pixel
 * column by calculateDataRow, then thinned and drawn as a polyline by
 * drawSingleTrace_withoutUnsafe. A 50 ms timer shrinks offset_cursor so that a marker moved
 * through its position setter glides to its new place over several frames.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;

namespace etray_core
{
/// <summary>
/// Implements ITracePlotter and IDisposable; the disposable resources are the layer bitmaps and
/// their Graphics objects, which Dispose(bool) releases.
/// </summary>
public class GraphicalTracePlotter: etray_core.ITracePlotter, System.IDisposable
{
	/// <summary>
	/// Each value corresponds to one of the three mode bits in drawFlags, and DrawMode1 keeps
	/// exactly one of those bits set whenever it is assigned.
	/// </summary>
	public enum DrawMode
	{
	    DRAW_DIRECT_ON_SCREEN,
	    DRAW_WITH_ONE_LAYER,
	    DRAW_WITH_TWO_LAYERS
	}

    /// <summary>
    /// Snapshot of zoom, view, marker and unit state that the PlotterSettings getter fills and its
    /// setter restores; the three unit members are copied to and from LengthConverter.
    /// </summary>
    public class Setup
    {
        public double ZoomFactor { get; set; }
        public ViewPos ViewPos { get; set; }
        public double FaultAtPos { get; set; }
        public bool FaultEnabled { get; set; }
        public double CursorOnePos { get; set; }
        public double CursorTwoPos { get; set; }
        public bool CursorOneEnabled { get; set; }
        public bool CursorTwoEnabled { get; set; }
        public double CableEndPos { get; set; }
        public bool CableEndEnabled { get; set; }
        public etray_analyze.CableEnd CableEndTyp { get; set; }
        public bool ICEMode { get; set; }
        public double ZeroPointPos { get; set; }
        public bool ZeroPointEnabled { get; set; }

        public double RateFactor { get; set; }
        public Settings.RateFactor RateUnit { get; set; }
        public Settings.MeasuringUnit MeasuringUnit { get; set; }
    }

    /// <summary>
    /// Visible window in buffer-index units: Start is the first index shown and Width is how many
    /// indices span the plot width.
    /// </summary>
    public class ViewPos
    {
        double start;
        public double Start {
            get { return start; }
            set
            {
                // A negative Start becomes 0, so panning or zooming past the left edge leaves
                // LeftSideReached true; for example assigning -12 stores 0.
                if (value < 0f) { start = 0f; return; }
                start = value;
            }
        }
        double width;
        public double Width {
            get { return width; }
            set { width = value; }
        }
        public bool LeftSideReached {
            get { return Start == 0.0; }
        }
        public bool RightSideReached {
            // Reads the range size from the settings singleton on every call, not from the
            // plotter's cached TdrRangeSize field.
            get { return (Start + Width) >= SettingsSingleton.getInstance().TdrRangeSize;  }
        }
        /// <summary>
        /// Copies both fields into a new object, so the PlotterSettings getter returns a Setup
        /// whose ViewPos does not share state with the live window.
        /// </summary>
        public new ViewPos clone ()
        {
            ViewPos aVP = new ViewPos();
            aVP.Start = this.Start;
            aVP.Width = this.Width;
            return aVP;
        }
    }

    public class TraceDraw
    {
        public Util.TraceData TraceData { get; set; }
        public System.Drawing.Color Color { get; set; }

        /// <summary>
        /// The trace data is copied through its own clone method, while Color is a value type and
        /// is copied by the assignment.
        /// </summary>
        public new TraceDraw clone ()
        {
            TraceDraw td = new TraceDraw();
            td.TraceData = this.TraceData.clone();
            td.Color = this.Color;
            return td;
        }
    }

    /// <summary>
    /// Places caption flags so they avoid each other and the scale labels; it is created on the
    /// first paint or picture export using the Size at that moment, and is reset when Size or
    /// PlotterSettings change.
    /// </summary>
    CaptionFlagCalculator cfc = null;
    /// <summary>
    /// Scratch point buffer for drawSingleTrace_bak, allocated with one slot per pixel column and
    /// dropped by Resize so it is rebuilt at the new width.
    /// </summary>
    System.Drawing.Point[] linesToDraw = null;

    protected long lastEvent;
    /// <summary>
    /// True when not running on a Windows CE device; in one-layer mode it makes every paint redraw
    /// layerOne even when no redraw bit is set.
    /// </summary>
    bool win32 = false;

    /// <summary>
    /// Pixel format of the drawing layers: 16 bit like the unit's display on Windows CE. Mono's
    /// libgdiplus cannot draw on 16-bit bitmaps (OutOfMemory), so elsewhere the layers are 32 bit.
    /// </summary>
    static readonly PixelFormat LAYER_FORMAT = Util.isWinCEDevice() ? PixelFormat.Format16bppRgb565 : PixelFormat.Format32bppRgb;

    /// <summary>
    /// layerOne holds the finished frame that paint copies to the screen and restores the moving
    /// marker bar from; layerTwo holds background and static content in two-layer mode;
    /// lowVoltageLayer holds a full frame without the fault trace, so the fault trace can later be
    /// redrawn on a fresh copy.
    /// </summary>
    Bitmap layerOne;
    Bitmap layerTwo;
    Bitmap lowVoltageLayer;
    Graphics gLayerOne;
    Graphics gLayerTwo;
    Graphics gLowVoltageLayer;

    /// <summary>
    /// One point per pixel column: X is the column index set by initializeDataRow, and Y is
    /// overwritten by calculateDataRow for each trace drawn; the valid start and end fields bound
    /// the columns that have data behind them.
    /// </summary>
    System.Drawing.Point[] dataRowToDraw;
    int dataRowToDraw_validStart;
    int dataRowToDraw_validEnd;
    /// <summary>
    /// Output buffer of the point-thinning step; it grows to dataRowToDraw's length and is never
    /// shrunk.
    /// </summary>
    System.Drawing.Point[] dataRowForDraw;

    /// <summary>
    /// Sum of pending marker jumps in time units. Each position setter adds old minus new, paint
    /// draws the moving bar at position plus this offset, and update() shrinks it each tick.
    /// Example: moving cursor one from 100 to 40 adds 60, so the bar is first drawn at 100, then at
    /// 76, then at 61.6, and so on.
    /// </summary>
    double offset_cursor;
    int start;
    System.Windows.Forms.Timer timer;
    /// <summary>
    /// Copied from the settings singleton in the constructor; it is the right-hand limit in
    /// buffer-index units for every clamp of the view.
    /// </summary>
    int TdrRangeSize;
    /// <summary>
    /// Zoom level; the view width is derived from it as TdrRangeSize minus Const.ZOOM_VALUE times
    /// the factor, so 0 shows the whole range.
    /// </summary>
    double currentZoomFactor;

	private static readonly object m_Lock = new object();

	/// <summary>
	/// Single-bit masks combined in drawFlags. REDRAW_* and the layer bits are requests that paint
	/// consumes, *_ENABLED and *_MOVING are marker state, and DIRECT/ONE/TWO select the drawing
	/// path. drawFlags starts with only FIRST_DRAW set, so no mode bit is set and paint draws
	/// directly on the target until DrawMode1 is assigned.
	/// </summary>
	private static int DRAW_REDRAW_BACKGROUND = 0x1;
	private static int DRAW_REDRAW_FOREGROUND = 0x2;
	private static int DRAW_CURSOR_ONE_MOVING = 0x4;
	private static int DRAW_CURSOR_ONE_ENABLED = 0x8;
	private static int DRAW_CURSOR_TWO_ENABLED = 0x10;
	private static int DRAW_CABLEEND_MOVING = 0x20;
	private static int DRAW_CABLEEND_ENABLED = 0x40;
	private static int DRAW_ZERO_POINT_MOVING = 0x80;
	private static int DRAW_ZERO_POINT_ENABLED = 0x100;
    private static int DRAW_RECALC_TRACEDATA = 0x200;
    private static int DRAW_FIRST_DRAW = 0x400;
    private static int DRAW_DRAW_ALL_IN_ONE = 0x800;
    private static int DRAW_CHANGERATE_FACTOR = 0x1000;
    private static int DRAW_DIRECT_ON_SCREEN = 0x2000;
    private static int DRAW_WITH_ONE_LAYER = 0x4000;
    private static int DRAW_WITH_TWO_LAYERS = 0x8000;
    private static int DRAW_TRACE_WITH_OFFSET = 0x10000;
    private static int DRAW_AS_ICEMODE = 0x20000;
    private static int DRAW_LOW_VOLTAGE_LAYER = 0x40000;
    private static int DRAW_FAULT_TRACE_LAYER = 0x80000;

    // now starting some new integer bit mask flags       
    // next free flag is 0x100000

    int drawFlags = GraphicalTracePlotter.DRAW_FIRST_DRAW;
	/// <summary>
	/// Read once when the object is built; paint uses it to decide how much of layerOne to copy
	/// back under the moving marker bar.
	/// </summary>
	Settings.OperatingSystem os = SettingsSingleton.getInstance().OS;

	Color cl_zeroline = Color.FromArgb(200,200,200);
	Color cl_red = Color.Red;
	Color fault_color = Color.DarkRed;
	
	System.Drawing.Pen pen_graph = new System.Drawing.Pen(Color.Red, 2);
	Queue<int[]> drawOrders = new Queue<int[]>();

	System.Drawing.SolidBrush sb_background = new System.Drawing.SolidBrush(Color.White);
	Pen p_well_prim_trace = new Pen(Color.Blue, 2);
	Pen p_well_sec_trace = new Pen(Color.Black, 2);
	Pen p_fault_trace = new Pen(Color.Red, 2);

	SolidBrush sb_cursor_one = Const.SolidBrush.Fault;
	SolidBrush sb_cursor_two = Const.SolidBrush.Marker;
	SolidBrush sb_cable_end = Const.SolidBrush.CableEnd;
	SolidBrush sb_zeropoint = Const.SolidBrush.Zeropoint;
	SolidBrush sb_transformer = Const.SolidBrush.TextTransformer;
	SolidBrush sb_scale_text = Const.SolidBrush.ScaleText;
    SolidBrush sb_caption_text = Const.SolidBrush.CaptionText;

	/// <summary>
	/// Indexed by a trace's position in TraceContainer.TraceList, so a debug trace that is skipped
	/// still uses up its index and the next trace keeps its own color.
	/// </summary>
	Color[] traceColors = { Color.Violet, Color.Tomato, Color.Teal, Color.Silver, Color.SandyBrown, 
	    Color.PaleGreen, Color.Orange, Color.Moccasin, Color.MidnightBlue, Color.Black};

	/// <summary>
	/// Strip image and rectangle for a marker bar; drawLiveContent fills the one for cursor one,
	/// and Resize replaces the cursor-one and cable-end entries with empty values.
	/// </summary>
	struct CursorImgInfo
	{
		public Image bitmap;
		public Graphics graphics;
		public Rectangle rectangle;
	}

	CursorImgInfo cii_cursor_one = new CursorImgInfo();
	CursorImgInfo cii_cable_end = new CursorImgInfo();
	CursorImgInfo cii_zero_point = new CursorImgInfo();

	/// <summary>
	/// zoomAction records the last zoom or pan direction; setZoomFactorWithoutChangeEvent uses it
	/// to decide whether to halve or double the requested trace time.
	/// </summary>
	enum Action { NONE, ZOOM_IN, ZOOM_OUT, MOVE_LEFT, MOVE_RIGHT, FIRST_DRAW };

    public enum Cursor { ZEROPOINT, CURSOR, CABLEEND  }

    Action zoomAction = Action.FIRST_DRAW;
	Pen p_red = new Pen(Color.Red, 2);
	Pen p_blue = new Pen(Color.Blue, 2);
	Pen p_cursor = new Pen(Color.LawnGreen, 2);
	
	/// <summary>
	/// Vertical scale used by drawTracePartialOwn and normalize to fit raw sample values around the
	/// middle line.
	/// </summary>
	double scaleF = 0.875;

    /// <summary>
    /// The view starts at the full range with Start 0. The 50 ms Windows Forms timer is created
    /// stopped and ticks on the UI thread; the CursorOnePos, CableEnd and ZeroPointPos setters
    /// start it.
    /// </summary>
    public GraphicalTracePlotter ()
    {
        this.ViewPos1 = new ViewPos();
        this.ViewPos1.Start = 0.0;
        this.ViewPos1.Width = SettingsSingleton.getInstance().TdrRangeSize;
        this.timer = new System.Windows.Forms.Timer();
        this.timer.Interval = 50;
        this.timer.Tick += new System.EventHandler(delegate(object sender, EventArgs ea) { this.update(sender, ea); });
        this.LengthConverter = new LengthConverter();
        this.win32 = !Util.isWinCEDevice();
        this.TdrRangeSize = SettingsSingleton.getInstance().TdrRangeSize;
    }

    /// <summary>
    /// Standard dispose pattern: release the resources and skip finalization.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// UnManaged Code löschen
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // The timer is disabled before its reference is dropped so no later tick calls update() on
        // a disposed plotter.
        if (this.timer != null)
        {
            this.timer.Enabled = false;
            this.timer = null;
        }
        // Each Graphics is disposed before the bitmap it draws on; any exception here is logged
        // and swallowed so disposal never throws.
        try
        {
            if (gLayerOne != null) gLayerOne.Dispose();
            if (gLayerTwo != null) gLayerTwo.Dispose();
            if (layerOne != null) layerOne.Dispose();
            if (layerTwo != null) layerTwo.Dispose();
            if (gLowVoltageLayer != null) gLowVoltageLayer.Dispose();
            if (lowVoltageLayer != null) lowVoltageLayer.Dispose();
        }
        catch (Exception exc)
        {
            TraceMonitor.LogException(exc);
        }
    }

    public LengthConverter LengthConverter { get; set; }

	/// <summary>
	/// Drops the resampling buffer so the next calculateDataRow allocates it again at the current
	/// Size.Width.
	/// </summary>
	public void reset()
	{
        this.dataRowToDraw = null;
        GC.Collect();
	}

    TracePlotterPictureBox pb;

	public void setPictureBox(TracePlotterPictureBox pb)
	{
		this.pb = pb;
	}

    double offset = 0.0f;
    double value = 0.0f;

    /// <summary>
    /// The setter adds the change to offset, computed in float precision; for example going from
    /// 1.5 to 4 adds 2.5.
    /// </summary>
    public double Value
    {
        get { return this.value; }
        set
        {
            offset += (float)value - (float)this.value;
            this.value = value;
        }
    }

    /// <summary>
    /// Call this after Size changes. It forces a first-draw and background redraw and drops the
    /// layer bitmaps and point buffers, so paint and calculateDataRow reallocate them at the new
    /// size; the Graphics and bitmaps are released by reference only, not disposed.
    /// </summary>
    public void Resize()
    {
        drawFlags |= GraphicalTracePlotter.DRAW_FIRST_DRAW | GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
        this.dataRowToDraw = null;

        // Placed at X -1, so the first strip restore before any bar is drawn copies at most column
        // 0.
        cursorDrawRecOld = new Rectangle(-1, 0, 2, Size.Height);

        this.cii_cursor_one = new CursorImgInfo();
        this.cii_cable_end = new CursorImgInfo();

        gLayerOne = null;
        gLayerTwo = null;
        layerOne = null;
        layerTwo = null;
        linesToDraw = null;

        GC.Collect();
    }

    public TraceContainer TraceContainer { get; set; }

    Size size;
    /// <summary>
    /// Assigning a size resets the caption-flag calculator but does not recreate the layers; Resize
    /// does that.
    /// </summary>
    public Size Size
    {
        get {
            return size;
        }
        set
        {
            this.size = value;
            if (cfc != null) cfc.reset(5);
        }
    }

    public ViewPos ViewPos1 { get; set; }

    public bool ZoomInPossible
    {
        get { return ViewPos1.Width > Const.MIN_VIEW_WIDTH; }
    }

    /// <summary>
    /// With ICE mode or a board other than MULTISHOT the range is fixed: zooming out is refused
    /// once the window reaches the right edge, unless cursor one is enabled and lies left of the
    /// zero point, and otherwise needs a zoom factor above 0. On MULTISHOT boards zooming out asks
    /// for a longer trace time, so it is refused once the pending RequestRange, or CurrentRange
    /// when nothing is pending, already reaches MAX_TRACE_TIME_USEC.
    /// </summary>
    public bool ZoomOutPossible
    {
        get {
            if (Memory.getInstance().IsIceMode || SettingsSingleton.getInstance().UnitSettings.CaptureBoardType != Const.CaptureBoardType.MULTISHOT)
            {
                if (!CursorOneEnabled && (ViewPos1.Start + ViewPos1.Width) >= this.TdrRangeSize) return false;
                if (CursorOneEnabled && cursorOnePos >= zeroPointPos && (ViewPos1.Start + ViewPos1.Width) >= this.TdrRangeSize) return false;
                return this.ZoomFactor > 0;
            }
            else
            {
                if ((Memory.getInstance().RequestRange == null && Memory.getInstance().CurrentRange.TraceTimeUSec >= SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC) ||
                    (Memory.getInstance().RequestRange != null && Memory.getInstance().RequestRange.TraceTimeUSec >= SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC))
                {
                    return false;
                }
                return true;
            }
        }
    }

	/// <summary>
	/// Clearing XORs the bit only after checking it is set, so clearing an already clear flag
	/// leaves drawFlags unchanged; the other boolean flag properties follow the same pattern.
	/// </summary>
	public bool CableEndEnabled
	{
	    get { return (drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_ENABLED) == GraphicalTracePlotter.DRAW_CABLEEND_ENABLED; }
	    set
	    {
		if(value){ drawFlags |= GraphicalTracePlotter.DRAW_CABLEEND_ENABLED; return; }
		if ((drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_ENABLED) == GraphicalTracePlotter.DRAW_CABLEEND_ENABLED)
		{ drawFlags ^= GraphicalTracePlotter.DRAW_CABLEEND_ENABLED; }
	    }
	}

    public etray_analyze.CableEnd CableEndTyp { get; set; }

    public String BackgroundMsg { get; set; }

	double cableEnd = 0.0;
	/// <summary>
	/// The new position is clamped to the zero point, the jump is added to offset_cursor for the
	/// glide animation, and the marker is enabled. Example: with zeroPointPos 2, assigning 1 stores
	/// 2.
	/// </summary>
	public double CableEnd
	{
		get { return cableEnd; }
		set
		{ // the user change the captionflag and moves it to another position
			double position = value;
			if (position < this.zeroPointPos) {
			    position = zeroPointPos;
			}
			this.offset_cursor += (this.cableEnd - position);
			this.cableEnd = position;
			
			this.drawFlags |= GraphicalTracePlotter.DRAW_CABLEEND_ENABLED;
			// The timer has to run for update() to shrink offset_cursor; without it the bar stays
			// drawn at the old position.
			this.timer.Enabled = true;
		}
	}

	/// <summary>
	/// Whichever value is assigned, a foreground redraw is requested and changes is raised, so the
	/// bar switches between the static marker and the moving overlay at once.
	/// </summary>
	public bool CableEndMoving
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING) == GraphicalTracePlotter.DRAW_CABLEEND_MOVING; }
	    set
	    {
		if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_CABLEEND_MOVING; }
		else if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING) == GraphicalTracePlotter.DRAW_CABLEEND_MOVING)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_CABLEEND_MOVING; }
		this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
		this.changeEvent();
	    }
	}

    /// <summary>
    /// The getter checks the one-layer bit before the two-layer bit and otherwise reports direct
    /// drawing; the setter clears the other two mode bits so paint sees only one.
    /// </summary>
    public DrawMode DrawMode1
    {
        get
        {
            if ((this.drawFlags & GraphicalTracePlotter.DRAW_WITH_ONE_LAYER) == GraphicalTracePlotter.DRAW_WITH_ONE_LAYER)
            {
		return DrawMode.DRAW_WITH_ONE_LAYER;
            }
            if ((this.drawFlags & GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS) == GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS)
            {
		return DrawMode.DRAW_WITH_TWO_LAYERS;
            }
            return DrawMode.DRAW_DIRECT_ON_SCREEN;
        }
        set
        {
            switch (value)
            {
                case DrawMode.DRAW_DIRECT_ON_SCREEN:
                    this.drawFlags &= ~GraphicalTracePlotter.DRAW_WITH_ONE_LAYER;
                    this.drawFlags &= ~GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS;
                    this.drawFlags |= GraphicalTracePlotter.DRAW_DIRECT_ON_SCREEN;

                    return;
                case DrawMode.DRAW_WITH_ONE_LAYER:
                    this.drawFlags &= ~GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS;
                    this.drawFlags &= ~GraphicalTracePlotter.DRAW_DIRECT_ON_SCREEN;
                    this.drawFlags |= GraphicalTracePlotter.DRAW_WITH_ONE_LAYER;
                    return;
                case DrawMode.DRAW_WITH_TWO_LAYERS:
                    this.drawFlags &= ~GraphicalTracePlotter.DRAW_WITH_ONE_LAYER;
                    this.drawFlags &= ~GraphicalTracePlotter.DRAW_DIRECT_ON_SCREEN;
                    this.drawFlags |= GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS;
                    return;
            }
        }
    }
    /// <summary>
    /// Sets the position with no zero-point clamp, no animation offset and no enable bit; movePos
    /// uses it to drag the marker along with the view.
    /// </summary>
    public double CableEndForce
    {
	    set { this.cableEnd = value; }
    }

    /// <summary>
    /// Only sets the foreground request and raises no event, so the update appears at the next
    /// paint triggered by something else.
    /// </summary>
    public void liveTraceDataChanged()
    {
	this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
    }

	public bool CursorOneEnabled
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED) == GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED; }
	    set
	    {
		    if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED; return; }
		    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED) == GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED)
		    { this.drawFlags ^= GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED; }
	    }
	}

	public bool CursorOneMoving
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING) == GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING; }
	    set
	    {
		if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING; }
		else if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING) == GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING; }
            
		this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
		this.changeEvent();
	    }
	}

	double cursorOnePos = 0.0;
	/// <summary>
	/// Unlike CableEnd there is no clamp here; the jump feeds the glide animation and the timer is
	/// started.
	/// </summary>
	public double CursorOnePos
	{
		get { return this.cursorOnePos; }
		set
		{ // the user change the captionflag and moves it to another position
			this.offset_cursor += (this.cursorOnePos - value);
			this.cursorOnePos = value;
			
			this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED;
			this.timer.Enabled = true;
		}
	}
	/// <summary>
	/// Sets the position and enables the marker without animation or starting the timer.
	/// </summary>
	public double CursorOneForce
	{
	    set {
		this.cursorOnePos = value;
		this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED;
	    }
	}

	public bool CursorTwoEnabled
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED) == GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED; }
	    set
	    {
		if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED; return; }
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED) == GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED; }
	    }
	}

    public double FaultAtPos { get; set; }

    public bool FaultEnabled { get; set; }

    public bool ICEMode
    {
        get { return (this.drawFlags & GraphicalTracePlotter.DRAW_AS_ICEMODE) == GraphicalTracePlotter.DRAW_AS_ICEMODE; }
        set
        {
            if (value) { this.drawFlags |= GraphicalTracePlotter.DRAW_AS_ICEMODE; return; }
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_AS_ICEMODE) == GraphicalTracePlotter.DRAW_AS_ICEMODE)
	    { this.drawFlags ^= GraphicalTracePlotter.DRAW_AS_ICEMODE; }
        }
    }

	double cursorTwoPos = 0.0;
	/// <summary>
	/// Cursor two has no animation path: paint never draws it as a moving bar, so its setter skips
	/// offset_cursor and the timer.
	/// </summary>
	public double CursorTwoPos
	{
	    get { return this.cursorTwoPos; }
	    set {
		this.cursorTwoPos = value;
		this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED;
	    }
	}
	public double CursorTwoForce
	{
	    set {
		this.cursorTwoPos = value;
		this.drawFlags |= GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED;
	    }
	}

	public bool ZeroPointMoving
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) == GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING; }
	    set
	    {
		if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING; }
		else if ((this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) == GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING; }
            
		this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
		this.changeEvent();
	    }
	}

	public bool ZeroPointEnabled
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED) == GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED; }
	    set
	    {
		if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED; return; }
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED) == GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED; }
	    }
	}

	double zeroPointPos= 0.0;
	/// <summary>
	/// Same glide behaviour as CursorOnePos; a view starting exactly at this position hides the
	/// zero-point bar and shows 0 on the left scale label.
	/// </summary>
	public double ZeroPointPos
	{
		get { return this.zeroPointPos; }
		set
		{ // the user change the captionflag and moves it to another position
			this.offset_cursor += (this.zeroPointPos - value);
			this.zeroPointPos = value;
			
			this.drawFlags |= GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED;
			this.timer.Enabled = true;
		}
	}
	
	public double ZeroPointForce
	{
		set
		{
	    	this.zeroPointPos = value;
			this.drawFlags |= GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED;
		}
	}

	/// <summary>
	/// While set, paint takes its own path: the scale and caption flags are drawn on the target
	/// after the layer copy, and drawStaticContent and drawLiveContent skip their own scale and
	/// flags.
	/// </summary>
	public bool ChangeRateFactor
	{
	    get { return (this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR; }
	    set
	    {
		if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR; }
		else if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR; }
            
		this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
		this.changeEvent();
	    }
	}

    /// <summary>
    /// Raised synchronously on the calling thread by the property setters, update() and the
    /// *Updated methods.
    /// </summary>
    public event System.EventHandler<EventArgs> changes;
    private void changeEvent()
    {
        if (changes != null)
        {
            changes( this, new EventArgs() );
        }
    }
    
    public bool Visible { get; set; }

    /// <summary>
    /// Each tick multiplies the offset by 0.6 and stops the timer once it is under 2 pixels at the
    /// current zoom. Example at 1 pixel per time unit: 10 becomes 6, 3.6, 2.16, then 1.296, which
    /// is under 2, so it is set to 0 on the fourth tick; changes is raised on every tick, including
    /// that last one.
    /// </summary>
    private void update(object sender, EventArgs ea)
    {
	    if (this.offset_cursor != 0.0) {
		    this.offset_cursor *= 0.6;
		    if (this.convertTimeInPixel(Math.Abs(this.offset_cursor)) < 2) { this.offset_cursor = 0; this.timer.Enabled = false; }
		    this.changeEvent();
  	    }
    }

	/// <summary>
	/// Pans the window by 10% of its width in the given direction, clamps it to the range, and
	/// drags a marker that is being moved so it stays inside the view. When the window cannot move
	/// any further, cursor one is stepped by 10 instead.
	/// </summary>
	public void movePos(int direction, Cursor cursor)
	{
	    this.zoomAction = (direction < 0 ? Action.MOVE_LEFT : Action.MOVE_RIGHT);

	    double markerPos = 0.0;
	    switch(cursor)
            {
            case Cursor.ZEROPOINT:
                markerPos = this.zeroPointPos;
                break;
            case Cursor.CABLEEND:
                markerPos = this.cableEnd;
                break;
            case Cursor.CURSOR:
                markerPos = this.cursorOnePos;
                break;
	    }

	    int markerPosInPixel = (int)(markerPos / this.Size.Width);

	    // Example: a width of 4000 gives a step of 400; the step is truncated to an integer when
	    // applied.
	    double wannaWidth = this.ViewPos1.Width * 10 / 100;
	    if (this.zoomAction == Action.MOVE_LEFT)
	    {
		if (this.ViewPos1.Start > 0)
		{
		    double start = this.ViewPos1.Start;
		    this.ViewPos1.Start -= (int)wannaWidth;
		    if (this.ViewPos1.Start < 0) this.ViewPos1.Start = 0;

            double zeroBufIndex = this.convertTimeInBufIdx(this.zeroPointPos);

		    // When panning left with cursor one, the window stops at the zero point instead of
		    // moving past it, provided it started to the right of it.
		    if (cursor == Cursor.CURSOR && start > zeroBufIndex &&
			this.ViewPos1.Start < zeroBufIndex) {
			this.ViewPos1.Start = zeroBufIndex;
		    }
		    // If the dragged cursor now lies left of the view start, it is pinned to the view
		    // start.
		    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING) == GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING &&
			    this.viewStartAtTime() >= this.CursorOnePos) {
			    this.CursorOneForce = this.viewStartAtTime();
		    }
		    // A dragged cable end may not see the view start before the zero point, so the window
		    // snaps back to the zero point's index.
		    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING) == GraphicalTracePlotter.DRAW_CABLEEND_MOVING &&
			    this.viewStartAtTime() < this.ZeroPointPos) {
			this.ViewPos1.Start = zeroBufIndex;
		    }
		    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING) == GraphicalTracePlotter.DRAW_CABLEEND_MOVING &&
			    this.viewStartAtTime() >= this.CableEnd) {
			    this.CableEndForce = this.viewStartAtTime();
		    }
		    this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
		    this.changeEvent();
		    return;
		}
	    }
	    else if ((this.ViewPos1.Start + this.ViewPos1.Width) < this.TdrRangeSize)
	    {
		// Example: range 16000, width 4000, start 12300 and step 400 give 12700, whose end 16700
		// is past the range, so the start is clamped to 12000.
		this.ViewPos1.Start += (int)wannaWidth;
		if ((this.ViewPos1.Start + this.ViewPos1.Width) > this.TdrRangeSize)
		{
		    this.ViewPos1.Start = (this.TdrRangeSize - this.ViewPos1.Width);
		}
		// When panning right, a dragged marker that lies left of the view start is placed at the
		// view end.
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING) == GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING &&
			this.viewStartAtTime() >= this.CursorOnePos) {
			this.CursorOneForce = this.viewEndAtTime();
		}
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING) == GraphicalTracePlotter.DRAW_CABLEEND_MOVING &&
			this.viewStartAtTime() >= this.CableEnd) {
			this.CableEndForce = this.viewEndAtTime();
		}
		this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
		this.changeEvent();
		return;
	    }

	    // Reached only when the window is already at the edge it was asked to move past. Cursor
	    // one moves 10 units through its animated setter, clamped to 1 on the left and to
	    // Size.Width - 1 on the right; for example 15 moving left gives 5, which is under 10, so
	    // it becomes 1.
	    if (this.zoomAction == Action.MOVE_LEFT)
	    {
		this.CursorOnePos = (this.CursorOnePos-10) < 10 ? 1 : (this.CursorOnePos-10);
		this.zoomAction = Action.NONE;
	    }
	    else
	    {
		this.CursorOnePos = (this.CursorOnePos+10) > (this.Size.Width-10) ? (this.Size.Width - 1): (this.CursorOnePos+10);
		this.zoomAction = Action.NONE;
	    }
	}

    /// <summary>
    /// Recomputes ViewPos1 for a new zoom factor without raising changes. It returns early when the
    /// factor is unchanged and the trace time is at most 81.92. Otherwise it keeps the active
    /// marker at the same fraction of the screen, or pins the window to the zero point, or on
    /// MULTISHOT boards requests a new range, and finally clamps the window.
    /// </summary>
    public void setZoomFactorWithoutChangeEvent(double requestedZoomFactor)
    {
        this.lastEvent = System.DateTime.Now.Ticks;
        AbstractRange currentRange = Memory.getInstance().CurrentRange;

        // don't change if not necessary
        if (this.currentZoomFactor == requestedZoomFactor
            && currentRange.TraceTimeUSec <= 81.92) return;

        double viewStartAtTime = this.viewStartAtTime();
        double markerPos = this.cursorOnePos;
        if (this.ZeroPointMoving) markerPos = this.zeroPointPos;

        // The zero point is used as the anchor while it is being dragged, otherwise cursor one.
        // markerZoomSide is the anchor's fraction of the plot width; for example pixel 200 of 800
        // gives 0.25.
        int markerPosinPixel = convertTimeInPixel(markerPos - viewStartAtTime);
        double markerZoomSide = markerPosinPixel / (double)Size.Width;

        // The old and new factor are compared before the old one is overwritten; a larger factor
        // means a narrower window, so it counts as zoom in.
        this.zoomAction = (this.currentZoomFactor < requestedZoomFactor ? Action.ZOOM_IN : Action.ZOOM_OUT);

        this.currentZoomFactor = requestedZoomFactor;
        if (this.currentZoomFactor < 0.0) this.currentZoomFactor = 0.0;

        // The view counts as pinned only when Start equals the zero point's buffer index exactly.
        bool viewStartIsPinned = ViewPos1.Start == convertTimeInBufIdx(this.zeroPointPos);
        double lastStart = ViewPos1.Start;
        double lastEnd = ViewPos1.Width;

	    bool sim_mode = Memory.getInstance().IsIceMode;
	    Const.CaptureBoardType cbt = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
	    if(sim_mode || (cbt != Const.CaptureBoardType.MULTISHOT))
	    {
		// 1. If sim_mode is on or not multishot
		// 		- If view is pinned from startmarker (=> both markers can't be moved)
		// 			- Calculate new width preserving the end of the trace at the right border of the view
		// 		- else
		// 			- Calculate new width
		//			- Calculate offset from new start
		//			- Calculate new start from offset
		// 			- Correct new start if view is pinned to the left
		if (this.zoomRequestedPinningFromStartMarker(viewIsStartingFromZeroPoint: viewStartIsPinned))
		{
		    // Pinned: Start is kept and only the width changes. If the window would run past the
		    // range, the width is cut to what remains and the factor is recomputed from it with
		    // the inverse of the width formula, so ZoomFactor matches what is shown.
		    this.ViewPos1.Width = (int)(this.TdrRangeSize - (Const.ZOOM_VALUE * this.ZoomFactor));
		    if ((this.ViewPos1.Width + this.ViewPos1.Start) > this.TdrRangeSize)
		    {
			this.ViewPos1.Width = this.TdrRangeSize - this.ViewPos1.Start;
			this.currentZoomFactor = (this.ViewPos1.Width - this.TdrRangeSize) / -Const.ZOOM_VALUE;
		    }
		}
		else
		{
		    this.ViewPos1.Width = (int)(this.TdrRangeSize - (Const.ZOOM_VALUE * this.ZoomFactor));
		    // The start moves by the width change times markerZoomSide, so the anchor keeps its
		    // place on screen. Example: width 4000 to 2000 with side 0.25 gives offset 500; start
		    // 1000 becomes 1500, and the anchor index 1000 + 0.25 × 4000 = 2000 equals 1500 + 0.25
		    // × 2000.
		    int offset = (int)((lastEnd - this.ViewPos1.Width) * markerZoomSide );
		    this.ViewPos1.Start += offset;

		    // Zooming out from a view that began at or right of the zero point does not carry the
		    // start left of it, unless the zero point itself is being dragged.
		    if (!ZeroPointMoving && this.ViewPos1.Start < convertTimeInBufIdx(zeroPointPos) &&
			    lastStart >= convertTimeInBufIdx(zeroPointPos)) {
			this.ViewPos1.Start = convertTimeInBufIdx(zeroPointPos);
		    }
		}
	    }
	    else
	    {
		// On MULTISHOT boards outside ICE mode, zooming is done by changing trace time. A new
		// range at half or double the current time is requested when the window would run past the
		// range while the time is within the target, or whenever the time is above the target; for
		// example zooming in at 327.68, which is above 163.84, requests 163.84. The window then
		// stretches to the end of the range and the factor is recomputed to match.
		this.ViewPos1.Width = (int)(this.TdrRangeSize - (Const.ZOOM_VALUE * this.ZoomFactor));
		double targetSampleTime = (this.zoomAction == Action.ZOOM_IN ? 163.84 : 81.92);
		if (((this.ViewPos1.Width + this.ViewPos1.Start) > this.TdrRangeSize && currentRange.TraceTimeUSec <= targetSampleTime) ||
			(currentRange.TraceTimeUSec > targetSampleTime))
		{
		    AbstractRange newRange = RangeFactory.createRange(
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType,
                SettingsSingleton.getInstance().UnitSettings.ExtendedRange,
                sim_mode
                );

		    if (this.zoomAction == Action.ZOOM_IN)
			newRange.requestTraceTimeUSec(currentRange.TraceTimeUSec/2);
		    else
			newRange.requestTraceTimeUSec(currentRange.TraceTimeUSec*2);

		    Memory.getInstance().RequestRange = newRange;

		    this.ViewPos1.Width = (this.TdrRangeSize - this.ViewPos1.Start);
		    this.currentZoomFactor = (this.ViewPos1.Width - this.TdrRangeSize) / -Const.ZOOM_VALUE;
		}
	    }
	    // Final clamps in order: start not below 0, width not above the range, start moved left so
	    // the window ends inside the range, and width not below Const.MIN_VIEW_WIDTH.
	    if (this.ViewPos1.Start < 0) this.ViewPos1.Start = 0;
	    if (this.ViewPos1.Width > this.TdrRangeSize) this.ViewPos1.Width = this.TdrRangeSize;
	    if ((this.ViewPos1.Start + this.ViewPos1.Width) > this.TdrRangeSize)
		this.ViewPos1.Start = (this.TdrRangeSize - this.ViewPos1.Width);
	    if (this.ViewPos1.Width < Const.MIN_VIEW_WIDTH) this.ViewPos1.Width = Const.MIN_VIEW_WIDTH;
	
	    // Only requests a background redraw and trace recalculation; the ZoomFactor setter raises
	    // changes afterwards.
	    this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND | GraphicalTracePlotter.DRAW_RECALC_TRACEDATA;
    }

    /// <summary>
    /// Zoom keeps the current start unless the zero point is being dragged; when cursor one is
    /// enabled, it does so only if the view already starts at the zero point.
    /// </summary>
    protected bool zoomRequestedPinningFromStartMarker(bool viewIsStartingFromZeroPoint)
    {
	    return !ZeroPointMoving && (CursorOneEnabled ? viewIsStartingFromZeroPoint : true);
    }

    /// <summary>
    /// Writes the factor without recomputing the window, unlike ZoomFactor.
    /// </summary>
    public double ZoomFactorRaw
	{
        get { return this.currentZoomFactor; }
        set { this.currentZoomFactor = value; }
	}

    public double ZoomFactor
    {
        get { return this.currentZoomFactor; }
        set
        {
            this.setZoomFactorWithoutChangeEvent(value);
            this.changeEvent();
        }
    }

    Rectangle cursorDrawRecOld;
    Rectangle cursorDrawRec;

    /// <summary>
    /// Paints one frame on g. It initializes the bar rectangles on the first call, builds cfc
    /// lazily, draws through the path chosen by drawFlags, overlays the bar of a marker being
    /// dragged, and clears FIRST_DRAW.
    /// </summary>
    public void paint(System.Drawing.Graphics g, bool firstOne)
    {
	if (firstOne) {
	    int height = this.Size.Height;
        cursorDrawRec = new System.Drawing.Rectangle(0,0, 2, height);
	    cursorDrawRecOld = new System.Drawing.Rectangle(0,0, 2, height);
	}
	if (cfc == null) cfc = new CaptionFlagCalculator(this.Size);

	// Rate-factor path: layerOne is redrawn and copied to g only when a redraw bit is set, while
	// the scale and all caption flags are drawn straight onto g on every call.
	if (((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR))
	{
	    cfc.reset(2);
	    if (layerOne == null){
		layerOne = new Bitmap(Size.Width, Size.Height, LAYER_FORMAT);
		gLayerOne = Graphics.FromImage(layerOne);
		this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND | GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
	    }
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND) == GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND ||
		(this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND) == GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND)
	    {
		this.drawBackground(gLayerOne);
		this.drawStaticContent(gLayerOne);
		this.drawLiveContent(gLayerOne);
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND) == GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND; }
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND) == GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND)
		{ this.drawFlags ^= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND; }
		g.DrawImage(layerOne, 0, 0);
	    }

	    // Transformer flags get slot indices counting from 1, while cursor one, cursor two and the
	    // cable end use slots 0, 1 and 2.
	    int offset = 1;
	    this.drawScala(g);
	    foreach (Util.TransformerData td in this.TraceContainer.TransformerList)
	    {
		this.drawCaptionFlag(g, td.Position, new System.Drawing.SolidBrush(Const.Color.TransformerColor(td.LikelyHood)),
				     this.sb_caption_text, offset++, 0, ElementTyp.TRANSFORMER);
	    }
	    if (this.CursorOneEnabled) {
		this.drawCaptionFlag(g, this.cursorOnePos, this.sb_cursor_one, this.sb_caption_text, 0, 0,
				     this.FaultEnabled && (this.FaultAtPos == this.cursorOnePos)?ElementTyp.FAULT:ElementTyp.CURSOR);
	    }
	    if (this.CursorTwoEnabled) {
		this.drawCaptionFlag(g, this.cursorTwoPos, this.sb_cursor_two, this.sb_caption_text, 1, 0,
				     ElementTyp.MARKER);
	    }
	    if (this.CableEndEnabled) {
		this.drawCableEndCaptionFlag(g, 2, 0);
	    }
	}else if ((this.drawFlags & GraphicalTracePlotter.DRAW_WITH_ONE_LAYER) == GraphicalTracePlotter.DRAW_WITH_ONE_LAYER
	    ) {
                cfc.reset(2);
                if (this.layerOne == null)
                {
                    this.layerOne = new Bitmap(this.Size.Width, this.Size.Height,
                        LAYER_FORMAT);
                    this.gLayerOne = Graphics.FromImage(this.layerOne);
                    this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND |
			GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
                }
		// One-layer path: on desktop builds the frame is redrawn on every paint, elsewhere only
		// when a redraw bit is set. The redraw bits are cleared before drawing starts.
		if ((this.drawFlags & (GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND |
			    GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND)) != 0 || this.win32)
		{
                    if ((this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND) ==
			GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND)
                    {
                        this.drawFlags ^= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
                    }
                    if ((this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND) ==
			GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND)
                    {
                        this.drawFlags ^= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
                    }
		    // The low-voltage request renders the whole scene except the fault trace into
		    // lowVoltageLayer, then makes layerOne a fresh copy of it with the fault trace drawn
		    // on top; both layer requests are then cleared.
		    if((this.drawFlags&GraphicalTracePlotter.DRAW_LOW_VOLTAGE_LAYER)==GraphicalTracePlotter.DRAW_LOW_VOLTAGE_LAYER)
		    {
			if (this.lowVoltageLayer == null)
			{
			    this.lowVoltageLayer = new Bitmap(this.Size.Width, this.Size.Height,
                                LAYER_FORMAT);
			    this.gLowVoltageLayer = System.Drawing.Graphics.FromImage(this.lowVoltageLayer);
			}
			this.drawBackground(gLowVoltageLayer);
			this.drawStaticContentWithoutFaultTrace(gLowVoltageLayer);
			this.drawLiveContent(gLowVoltageLayer);
			if (this.layerOne != null) this.layerOne.Dispose();
			if (this.gLayerOne != null) this.gLayerOne.Dispose();
			this.layerOne = new Bitmap(this.lowVoltageLayer);
			this.gLayerOne = System.Drawing.Graphics.FromImage(layerOne);
			this.drawFaultTrace(gLayerOne);
			g.DrawImage(this.layerOne, 0, 0);
			this.drawFlags &= ~DRAW_FAULT_TRACE_LAYER;
			this.drawFlags &= ~DRAW_LOW_VOLTAGE_LAYER;
		    }else if((this.drawFlags&GraphicalTracePlotter.DRAW_FAULT_TRACE_LAYER)==GraphicalTracePlotter.DRAW_FAULT_TRACE_LAYER)
		    {
			if (this.layerOne != null) this.layerOne.Dispose();
			if (this.gLayerOne != null) this.gLayerOne.Dispose();
			this.layerOne = new Bitmap(this.lowVoltageLayer);
			this.gLayerOne = System.Drawing.Graphics.FromImage(layerOne);
			this.drawFaultTrace(gLayerOne);
			g.DrawImage(this.layerOne, 0, 0);
			this.drawFlags &= ~DRAW_FAULT_TRACE_LAYER;
		    }else{
                	this.drawBackground(gLayerOne);
			this.drawStaticContent(gLayerOne);
			this.drawLiveContent(gLayerOne);
			g.DrawImage(this.layerOne, 0, 0);
		    }
		}
	    }
	    else if ((this.drawFlags & GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS) ==
		    GraphicalTracePlotter.DRAW_WITH_TWO_LAYERS)
	    {

                // Two-layer path: background and static content are redrawn into layerTwo on every
                // paint, copied into layerOne, and live content is drawn over them before the
                // result goes to g.
                cfc.reset(2);
                if (this.layerTwo == null)
                {
                    this.layerTwo = new Bitmap(this.Size.Width, this.Size.Height,
                        LAYER_FORMAT);
                    this.gLayerTwo = Graphics.FromImage(this.layerTwo);
                }
                this.drawBackground(gLayerTwo);
		this.drawStaticContent(gLayerTwo);

		if (this.layerOne == null)
		{
                    this.layerOne = new Bitmap(this.Size.Width, this.Size.Height, LAYER_FORMAT);
		    this.gLayerOne = Graphics.FromImage(this.layerOne);
		}
		gLayerOne.DrawImage(this.layerTwo, 0, 0);
		this.drawLiveContent(gLayerOne);
		g.DrawImage(this.layerOne, 0, 0);
	    }else{

                // Direct path: everything is drawn straight onto g each time, with no cached
                // layer.
                cfc.reset(2);
		this.drawBackground(g);
		this.drawStaticContent(g);
		this.drawLiveContent(g);
	    }

	    // Only one bar is drawn as moving, with priority cursor one, then cable end, then zero
	    // point; the zero point is skipped in ICE mode.
	    double cursorPos = -1; Brush cIndex =  null;
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING) ==
		GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING)
	    { 
		cursorPos = this.cursorOnePos;
		cIndex =  this.sb_cursor_one;
	    }
	    else if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING)
		== GraphicalTracePlotter.DRAW_CABLEEND_MOVING)
	    { 
		cursorPos = this.cableEnd;
		cIndex =  this.sb_cable_end;
	    }
	    else if (((this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) ==
		    GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) && ((this.drawFlags & GraphicalTracePlotter.DRAW_AS_ICEMODE)==0))
	    {
		cursorPos = this.zeroPointPos;
		cIndex =  this.sb_zeropoint;
	    }

	    if (cursorPos > -1)
	    {
		// The bar is drawn at the marker position plus the pending glide offset, relative to the
		// view start, and clamped so its 2 pixels stay inside the plot.
		this.cursorDrawRec.X = convertTimeInPixel(cursorPos + this.offset_cursor - viewStartAtTime());
		if (this.cursorDrawRec.X > (this.Size.Width - 2)) {
		    this.cursorDrawRec.X = this.Size.Width - 2;
		}

		// On WIN the whole cached layer is copied back. Elsewhere only the 2-pixel strip under the
		// previous bar is restored from layerOne, which is cheaper. Either way layerOne must hold
		// the finished frame. Without a layer the frame was just drawn on g, so nothing is
		// restored.
		if (layerOne == null) {
		} else if (os == Settings.OperatingSystem.WIN) {
		    g.DrawImage(layerOne, 0, 0);
		}else {
		    g.DrawImage(layerOne, this.cursorDrawRecOld, this.cursorDrawRecOld, GraphicsUnit.Pixel);
		}
		g.FillRectangle(cIndex, this.cursorDrawRec);
		// Stores the rectangle so the next paint restores exactly the pixels this bar covered.
		cursorDrawRecOld = cursorDrawRec;
	    }
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_FIRST_DRAW) == GraphicalTracePlotter.DRAW_FIRST_DRAW)
	    {
		this.drawFlags ^= GraphicalTracePlotter.DRAW_FIRST_DRAW;
	    }
    }

    /// <summary>
    /// Draws the primary well trace, then the enabled markers that are not being dragged, each with
    /// its caption unless the rate-factor mode is active. A marker being dragged is left to paint's
    /// moving-bar overlay.
    /// </summary>
    private void drawLiveContent(Graphics g)
    {
        this.cfc.reset(1);
        if (this.TraceContainer != null && TraceContainer.PrimaryWellTrace != null && this.TraceContainer.PrimaryWellTrace.Filled)
        {
	    // Waits for the Locked flag in 5 ms sleeps; the finally block clears it again, so an
	    // exception while drawing cannot leave the trace locked.
	    while(TraceContainer.PrimaryWellTrace.Locked)
	    {
		    System.Threading.Thread.Sleep(5);
	    }
	    TraceContainer.PrimaryWellTrace.Locked = true;
	    try {
            this.drawTrace(g, p_well_prim_trace, this.TraceContainer.PrimaryWellTrace, (drawFlags&GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET) == GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET);
	    } finally {
	    TraceContainer.PrimaryWellTrace.Locked = false;
	    }
        }

	if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED) == GraphicalTracePlotter.DRAW_CURSOR_TWO_ENABLED)
	{
	    this.drawCursor(g, this.cursorTwoPos, this.sb_cursor_two);
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
		this.drawCaptionFlag(g, this.cursorTwoPos, this.sb_cursor_two, this.sb_caption_text, 1, 1, ElementTyp.MARKER);
	}

	if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_ENABLED) == GraphicalTracePlotter.DRAW_CABLEEND_ENABLED)
	{
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CABLEEND_MOVING) == 0)
	    {
		this.drawCursor(g, this.cableEnd, this.sb_cable_end);
		if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
		    this.drawCableEndCaptionFlag(g, 0, 1);
	    }
	}

	if ((this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED) == GraphicalTracePlotter.DRAW_ZERO_POINT_ENABLED &&
		(this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) == 0 && (this.drawFlags
            & GraphicalTracePlotter.DRAW_AS_ICEMODE) == 0)
	{
            // The zero-point bar is hidden when the view starts exactly at it, the case in which
            // the left scale label reads 0.
            if (convertTimeInBufIdx(zeroPointPos) != ViewPos1.Start)
            {
	    this.drawCursor(g, this.zeroPointPos, this.sb_zeropoint);
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
		this.drawCaptionFlag(g, this.zeroPointPos, this.sb_zeropoint, this.sb_caption_text, 0, 1, ElementTyp.ZEROPOINT);
            }
	}

	// Outside picture export, the cursor-one strip buffer is created once at Size.Height, and its
	// rectangle takes its X from CursorOnePos cast to int.
	if ((this.drawFlags & GraphicalTracePlotter.DRAW_DRAW_ALL_IN_ONE) == 0)
	{
	    if (this.cii_cursor_one.bitmap == null)
	    {
		this.cii_cursor_one.bitmap = new System.Drawing.Bitmap(2, this.Size.Height);
		this.cii_cursor_one.graphics = System.Drawing.Graphics.FromImage(this.cii_cursor_one.bitmap);
	    }
	    this.cii_cursor_one.rectangle = new Rectangle((int)this.CursorOnePos, 0, 2, this.Size.Height);
	}

	if ((this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED) ==
		GraphicalTracePlotter.DRAW_CURSOR_ONE_ENABLED &&
		(this.drawFlags & GraphicalTracePlotter.DRAW_CURSOR_ONE_MOVING) == 0)
	{
	    this.drawCursor(g, this.cursorOnePos, this.sb_cursor_one);
	    if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
		this.drawCaptionFlag(g, this.cursorOnePos, this.sb_cursor_one, this.sb_caption_text, 0, 1,
				     (this.FaultEnabled && this.cursorOnePos == this.FaultAtPos)?ElementTyp.FAULT:ElementTyp.CURSOR);
	}

	// The foreground request is served once live content is drawn.
	if((this.drawFlags & GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND) == GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND)
	{ this.drawFlags ^= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND; 
	}
    }

    /// <summary>
    /// Time span of the whole view, Width times TraceTimeUSec over SamplesPerTrace, scaled by the
    /// pixel fraction. Example: width 4000, time 81.92 and 16384 samples give a span of 20; on an
    /// 800-pixel plot one pixel is 0.025.
    /// </summary>
    public double convertPixelInTime(int widthPixel)
    {
        AbstractRange actualRange = Memory.getInstance().CurrentRange;
        double timePerSample = this.ViewPos1.Width * actualRange.TraceTimeUSec / actualRange.SamplesPerTrace;
        return timePerSample * widthPixel / this.Size.Width;
    }

    /// <summary>
    /// Truncates toward zero; with 0.025 per pixel, a time of 0.06 gives 2.4, so pixel 2.
    /// </summary>
    public int convertTimeInPixel(double time)
    {
	double timePerPixel = this.convertPixelInTime(1);
	return (int) (time / timePerPixel);
    }

    /// <summary>
    /// Uses a freshly built range from the current settings instead of CurrentRange, and scales the
    /// index by that range's PointsPerSample.
    /// </summary>
    public double convertTimeInBufIdxNewRange(double time)//for moving cableend usage with replotting with hittileutils
    {
    	//create new range 
    	bool ext = SettingsSingleton.getInstance().UnitSettings.ExtendedRange ;
	    Const.CaptureBoardType cbt = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType ;
	    bool sim_mode = Memory.getInstance().IsIceMode;
        //calculate new position
    	AbstractRange range = RangeFactory.createRange(cbt,ext,sim_mode);
    	return (range.SamplesPerTrace * time / range.TraceTimeUSec) * range.PointsPerSample;
    }

    /// <summary>
    /// Example: time 10 with 16384 samples over 81.92 gives index 2000; convertBufIdxInTime is the
    /// inverse.
    /// </summary>
    public double convertTimeInBufIdx(double time)
    {
        AbstractRange actualRange = Memory.getInstance().CurrentRange;
        return actualRange.SamplesPerTrace * time / actualRange.TraceTimeUSec;
    }

    public double convertBufIdxInTime(double bufIdx)
    {
        AbstractRange actualRange = Memory.getInstance().CurrentRange;
        return actualRange.TraceTimeUSec * bufIdx / actualRange.SamplesPerTrace;
    }

    /// <summary>
    /// Maps the window's Start index to time with the current range; viewEndAtTime does the same
    /// for Start plus Width.
    /// </summary>
    public double viewStartAtTime()
    {
        AbstractRange actualRange = Memory.getInstance().CurrentRange;
        return actualRange.TraceTimeUSec * this.ViewPos1.Start / actualRange.SamplesPerTrace;
    }

    public double viewEndAtTime()
    {
        AbstractRange actualRange = Memory.getInstance().CurrentRange;
        return actualRange.TraceTimeUSec * (this.ViewPos1.Start + this.ViewPos1.Width) / actualRange.SamplesPerTrace;
    }


    /// <summary>
    /// The width argument is a time position. Bars left of the view or beyond the plot width are
    /// skipped, and one in the last column is pulled in so its 2-pixel rectangle stays visible.
    /// </summary>
    private void drawCursor(System.Drawing.Graphics g, double width, System.Drawing.SolidBrush sb)
    {
        int intWidth = convertTimeInPixel(width - viewStartAtTime());
        if (intWidth < 0) return;
        if (intWidth > Size.Width) return;
        if (intWidth > (Size.Width - 2)) intWidth = (Size.Width - 2);
        var cursorRec = new Rectangle();

        cursorRec.X = intWidth;
        if (cursorRec.X > (Size.Width - 2)) cursorRec.X = (Size.Width - 2);
        cursorRec.Width = 2;
        cursorRec.Height = Size.Height;
        g.FillRectangle(sb, cursorRec);
    }

    /// <summary>
    /// Picks a translation key and orientation bits from CableEndTyp and labels the flag with the
    /// distance from the zero point; for any other type the label is just that distance.
    /// </summary>
    private void drawCableEndCaptionFlag(System.Drawing.Graphics g, int idx, int layer)
    {
	string cableEndText = null;
	int orientation = 0;

	switch (CableEndTyp)
	{
	case etray_analyze.CableEnd.NoCable:
            cableEndText = "Locate.TracePlotter.CaptionFlag.CableEnd.Unknown";
	    orientation |= 72;
	    break;
	case etray_analyze.CableEnd.Open:
            cableEndText = "Locate.TracePlotter.CaptionFlag.CableEnd.Open";
	    orientation |= 72;
            break;
            case etray_analyze.CableEnd.Short:
                cableEndText = "Locate.TracePlotter.CaptionFlag.CableEnd.Short";
	    orientation |= 24;
                break;
        default:
	    orientation |= 136;
            break;
        }
        // The translated text is used as a format string, with the distance as argument {0}.
        string text = String.Format(cableEndText != null ? SettingsSingleton.getInstance().Translator.getTranslation(cableEndText) : "{0}",
                this.LengthConverter.valueToString(this.CableEnd - this.ZeroPointPos));

        this.drawCaptionFlag(g, this.CableEnd, text, this.sb_cable_end, this.sb_caption_text, idx, layer, ElementTyp.CABLEEND, orientation);
        return;
    }

    /// <summary>
    /// Builds the caption text for a marker or transformer and passes it to the drawing overload.
    /// In ICE mode, cursor-two flags are not drawn, and cursor-one distances are measured from
    /// cursor two instead of the zero point.
    /// </summary>
    private void drawCaptionFlag(System.Drawing.Graphics g, double width, System.Drawing.SolidBrush sbBox, System.Drawing.SolidBrush sbText, int idx, int layer, ElementTyp typ)
    {
        string caption = "";

        if ((this.drawFlags & DRAW_AS_ICEMODE) == DRAW_AS_ICEMODE && typ == ElementTyp.MARKER)
            return;

	int orientation = 0;

        switch (typ)
        {
            case ElementTyp.TRANSFORMER:
                // In the format, the slot index is argument {0} and the distance is argument {1}.
                caption = String.Format(SettingsSingleton.getInstance().Translator.getTranslation("Locate.TracePlotter.CaptionFlag.Transformer") + " {1}",
                    idx, this.LengthConverter.valueToString(width - this.ZeroPointPos));
		orientation |= 24;
                break;
            case ElementTyp.FAULT:
		caption = String.Format(SettingsSingleton.getInstance().Translator.getTranslation("Locate.TracePlotter.CaptionFlag.FaultAt"), this.LengthConverter.valueToString(width - this.ZeroPointPos));
		orientation |= 24;
		break;
	    default:
                if ((this.drawFlags & DRAW_AS_ICEMODE) == DRAW_AS_ICEMODE && typ == ElementTyp.CURSOR)
                    caption = this.LengthConverter.valueToString(width - this.cursorTwoPos);
                else
                    caption = this.LengthConverter.valueToString(width - this.ZeroPointPos);
		orientation |= 136;
                break;
        }

        this.drawCaptionFlag(g, width, caption, sbBox, sbText, idx, layer, typ, orientation);
    }

    /// <summary>
    /// Draws nothing if the position is outside the view. The box starts at the position's pixel,
    /// is pulled left to keep a scaled 10-pixel margin at the right edge, and takes its vertical
    /// position from cfc; only the y result is applied.
    /// </summary>
    private void drawCaptionFlag(System.Drawing.Graphics g, double width, string caption, System.Drawing.SolidBrush sbBox, System.Drawing.SolidBrush sbText, int idx, int layer, ElementTyp typ, int orientation)
    {
        if (!(width >= viewStartAtTime() && width <= viewEndAtTime())) return;

        System.Drawing.Font font = typ == ElementTyp.FAULT ? SettingsSingleton.getInstance().getSmallFont : SettingsSingleton.getInstance().getMiniFont;
        System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
        stringFormat.Alignment = System.Drawing.StringAlignment.Center;// for horizontal position LineAlignment for vertical position
        stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

        System.Drawing.SizeF textSize = g.MeasureString(caption, font);
        System.Drawing.RectangleF textOut = new System.Drawing.RectangleF
            (
                this.convertTimeInPixel(width - this.viewStartAtTime()),
                0,
                textSize.Width + 4,
                textSize.Height
            );
	if ((textOut.X + textOut.Width) > (Size.Width - Util.scaledWidth(10)))
	{ textOut.X = (Size.Width - textOut.Width - Util.scaledWidth(10)); }

	int x = 0;
	int y = 0;
	this.cfc.nextCaptionFlag(layer, (int)textOut.X, (int)textOut.Width, (int)textOut.Height, out x, out y, typ, orientation);
	
	textOut.Y = y;

        g.FillRectangle(sbBox, (int)textOut.Left, (int)textOut.Y, (int)textOut.Width, (int)textOut.Height);
        g.DrawString(
            caption,
            font,
            sbText,
            textOut,
            stringFormat
        );
    }

    /// <summary>
    /// Only allocates layerTwo and its Graphics on first use; it draws nothing.
    /// </summary>
    private void drawLayerTwo()
    {
        if (this.layerTwo == null)
        {
            this.layerTwo = new Bitmap(this.Size.Width, this.Size.Height, LAYER_FORMAT);
            this.gLayerTwo = Graphics.FromImage(this.layerTwo);
        }
    }

    /// <summary>
    /// Order sets the stacking: scale, trace list, secondary well trace, fault trace, then
    /// transformers on top.
    /// </summary>
    private void drawStaticContent(Graphics g)
    {
	if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
	    this.drawScala(g);
        this.drawTraceList(g);
        this.drawSecondaryWellTrace(g);
	this.drawFaultTrace(g);
        this.drawTransformers(g);
    }

    /// <summary>
    /// Same stack without the fault trace; paint uses it for lowVoltageLayer so the fault trace can
    /// be added separately.
    /// </summary>
    private void drawStaticContentWithoutFaultTrace(Graphics g)
    {
	if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
	    this.drawScala(g);
        this.drawTraceList(g);
        this.drawSecondaryWellTrace(g);
        this.drawTransformers(g);
    }

    private void drawFaultTrace(Graphics g)
    {
        if (this.TraceContainer != null && this.TraceContainer.FaultTrace != null && this.TraceContainer.FaultTrace.Filled)
        {
            this.drawTrace(g, p_fault_trace, this.TraceContainer.FaultTrace);
        }
    }

    private void drawSecondaryWellTrace(Graphics g)
    {
        if (this.TraceContainer != null && this.TraceContainer.SecondaryWellTrace != null && this.TraceContainer.SecondaryWellTrace.Filled)
        {
            this.drawTrace(g, p_well_sec_trace, this.TraceContainer.SecondaryWellTrace);
        }
    }

    /// <summary>
    /// Debug traces are drawn in their own color and only for logged-in users ranked
    /// CUSTOMER_EXPERT or higher; all other traces take a color from traceColors by their index.
    /// </summary>
    private void drawTraceList(Graphics g)
    {
        if (this.TraceContainer != null && this.TraceContainer.TraceList != null)
        {
            for (int i = 0, l = this.TraceContainer.TraceList.Count; i < l; i++)
            {
                if (this.TraceContainer.TraceList[i].Typ == Util.TraceData.TraceTyp.DEBUG_TRACE)
                {
                    if (SettingsSingleton.getInstance().LoggedInUser >= Settings.LoggedInUserType.CUSTOMER_EXPERT)
                    {
                        this.drawTrace(
                            g,
                            new System.Drawing.Pen(((Util.DebugTraceData)this.TraceContainer.TraceList[i]).DrawingColor, 2),
                            this.TraceContainer.TraceList[i]
                        );
                    }
                }
                else
                {
                    this.drawTrace(
                        g,
                        new System.Drawing.Pen(traceColors[i], 2),
                        this.TraceContainer.TraceList[i]
                    );
                }
            }
        }
    }

    /// <summary>
    /// Draws the left and right length labels. While the zero point is dragged both are absolute
    /// times; when the view starts exactly at the zero point the left label is 0; otherwise both
    /// are relative to the zero point.
    /// </summary>
    private void drawScala(Graphics g)
    {
        System.Drawing.Font font = SettingsSingleton.getInstance().getSmallFont;
        double length = 0.0;

	if ((this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) ==
	    GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING)
	{
            length = this.viewStartAtTime();
	}else if(ViewPos1.Start == convertTimeInBufIdx(zeroPointPos))
        {
            length = 0.0;
        }else{
        	length = this.viewStartAtTime() - this.zeroPointPos;
        }

        System.Drawing.RectangleF startRect = new System.Drawing.RectangleF(
			5,
			this.Size.Height - 30,
			130,
			30 );
        String startText = this.LengthConverter.valueToString(length);

        StringFormat stringFormat = new StringFormat();
        stringFormat.Alignment = StringAlignment.Near;
        g.FillRectangle(this.sb_background, (int)startRect.X,(int)startRect.Y,(int)startRect.Width,(int)startRect.Height);
        g.DrawString(
            startText,
            font,
            this.sb_scale_text,
            startRect,
            stringFormat
        );
        // Reserves the label area, extended 20 pixels upward (and 10 to the left for this label),
        // so cfc keeps caption flags away from it.
        this.cfc.addAreaForNothingDraw((int)startRect.X - 10, (int)startRect.Y - 20, (int)startRect.Width + 10, (int)startRect.Height + 20, 2);

        stringFormat.Alignment = StringAlignment.Far;
        startText = this.LengthConverter.valueToString(this.viewEndAtTime() -
            ((this.drawFlags & GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING) ==
            GraphicalTracePlotter.DRAW_ZERO_POINT_MOVING ? 0.0 : this.zeroPointPos));
        startRect.X = this.Size.Width - startRect.Width - 5;
        g.FillRectangle(this.sb_background, (int)startRect.X, (int)startRect.Y, (int)startRect.Width, (int)startRect.Height);
        g.DrawString(
            startText,
            font,
            this.sb_scale_text,
            startRect,
            stringFormat
        );

        this.cfc.addAreaForNothingDraw((int)startRect.X, (int)startRect.Y - 20, (int)startRect.Width, (int)startRect.Height + 20, 2);
    }

    /// <summary>
    /// All transformer bars are drawn first and their flags afterwards, numbered from 1; the flags
    /// are skipped in rate-factor mode.
    /// </summary>
    private void drawTransformers(Graphics g)
    {
        if (this.TraceContainer == null || this.TraceContainer.TransformerList == null) return;

        foreach (Util.TransformerData td in this.TraceContainer.TransformerList)
        {
            this.drawCursor(g, td.Position, new System.Drawing.SolidBrush(Const.Color.TransformerColor(td.LikelyHood)));
        }

        if ((this.drawFlags & GraphicalTracePlotter.DRAW_CHANGERATE_FACTOR) == 0)
        {
            int idx = 1;
            foreach (Util.TransformerData td in this.TraceContainer.TransformerList)
            {
                this.drawCaptionFlag(g, td.Position, new System.Drawing.SolidBrush(Const.Color.TransformerColor(td.LikelyHood)),
                    this.sb_caption_text, idx++, 2, ElementTyp.TRANSFORMER);
            }
        }
    }

    /// <summary>
    /// Pointer-based form of the thinning in drawSingleTrace_withoutUnsafe that works over the
    /// whole point array, using linesToDraw as scratch and copying the kept points into an
    /// exact-length array for DrawLines.
    /// </summary>
    private unsafe void drawSingleTrace_bak(System.Drawing.Graphics g, System.Drawing.Pen pen, System.Drawing.Point[] points)
    {
			TraceMonitor.Debug("drawSingleTrace calling");
			if(points == null)
			{
				TraceMonitor.Debug("points == null");
			}
			if(points != null)
			{
				if(points.Length < 1)
				{
					TraceMonitor.Debug("points < 1");
				}
			}
  	if (points == null || points.Length < 1) return;

        double factor = Double.MaxValue;
        double height = 0.0;

        int linesToDrawIdx = 0;
        if(linesToDraw == null){
            linesToDraw = this.initializeDataRow(this.Size.Width);
        }

        unsafe
        {
            fixed(Point *linesToDrawPtr = linesToDraw, pointsPtr = points)
            {
                Point *linesToDrawPtr_l = linesToDrawPtr, pointsPtr_l = pointsPtr;
                linesToDrawPtr_l->X = pointsPtr_l->X;
                linesToDrawPtr_l->Y = pointsPtr_l->Y;
                linesToDrawPtr_l++;
                linesToDrawIdx++;
                int status = 0;
                int end = points.Length - 1;
                while(status < end - 1)
                {
                    if(factor == Double.MaxValue)
                    {
                        height = (pointsPtr_l + status + 1)->Y - (pointsPtr_l + status)->Y;
                        factor = (height == 0) ? 0 : ((pointsPtr_l + status + 1)->X - (pointsPtr_l + status)->X) / height;
                    }
                    for(int i = status + 2; i <= end; i++)
                    {
                        double newValue = (pointsPtr_l + status)->Y + (i - status) * factor;
                        if((Math.Abs(newValue - (pointsPtr_l + i)->Y) >= 0.5 ) ||
                           (i >= (end - 1))
                          )
                        {
                            linesToDrawPtr_l->X = (pointsPtr_l + i - 1)->X;
                            linesToDrawPtr_l->Y = (pointsPtr_l + i - 1)->Y;
                            linesToDrawPtr_l++;
                            linesToDrawIdx++;
                            status += i - status - 1;
                            factor = Double.MaxValue;
                            break;
                        }
                    }
                }//eow
            }//eof
        }//eou
        Point[] linesToDrawFinalPtr = new Point[linesToDrawIdx];
			  unsafe
            {
                fixed (Point* linesToDrawPtr = linesToDraw, linesToDrawFinalPtr_1 = linesToDrawFinalPtr)
                {
                    Point* linesToDrawFinalPtr_l = linesToDrawFinalPtr_1, linesToDrawPtr_l = linesToDrawPtr,
                        linesToDrawFinalPtr_end = linesToDrawFinalPtr_1 + linesToDrawIdx;

                    while (linesToDrawFinalPtr_l < linesToDrawFinalPtr_end)
                    {
                        linesToDrawFinalPtr_l->X = linesToDrawPtr_l->X;
                        linesToDrawFinalPtr_l->Y = linesToDrawPtr_l->Y;
                        linesToDrawFinalPtr_l++;
                        linesToDrawPtr_l++;
                    }//eow
                }//eof
            }//eou

            try
            {
						TraceMonitor.Debug("draw lines");
                g.DrawLines(pen, linesToDrawFinalPtr);
            }
            catch (System.Exception)
            {
            }
    }

    private void drawSingleTrace_withoutUnsafe(System.Drawing.Graphics g, System.Drawing.Pen pen, System.Drawing.Point[] points)
    {
	drawSingleTrace_withoutUnsafe(g, pen, points, false);
    }
    /// <summary>
    /// Thins the valid range of dataRowToDraw before drawing. From an anchor point, each following
    /// point is compared with a prediction made from the anchor's Y and a factor; the first that
    /// differs by at least 0.5, or that reaches end - 1, ends the run, and the point before it is
    /// kept as the next anchor. Example: Y values 5,5,5,5,5,9 keep points 0, 3 and 4.
    /// </summary>
    private void drawSingleTrace_withoutUnsafe(System.Drawing.Graphics g, System.Drawing.Pen pen, System.Drawing.Point[] points, bool withOffset)
    {
  	if (points == null || points.Length < 1) return;
        double factor = Double.MaxValue;
        double height = 0.0;

        // The buffer takes its size from dataRowToDraw and is rebuilt when that grows.
        if(this.dataRowForDraw == null || this.dataRowForDraw.Length < this.dataRowToDraw.Length)
        {
            this.dataRowForDraw = new Point[this.dataRowToDraw.Length];
        }

        dataRowForDraw[0].X = points[this.dataRowToDraw_validStart].X;
        dataRowForDraw[0].Y = points[this.dataRowToDraw_validStart].Y;

        int linesToDrawIdx = 1;
        int status = this.dataRowToDraw_validStart;
        int end = this.dataRowToDraw_validEnd - 1;
        while(status < end - 1)
        {
            if(factor == Double.MaxValue)
            {
                height = (points[status + 1].Y - points[status].Y);
                factor = (height == 0) ? 0 : ((points[status + 1].X - points[status].X) / height);
            }
            for(int i = status + 2; i <= end; i++)
            {
                double newValue = points[status].Y + (i - status) * factor;
                if((Math.Abs(newValue - points[i].Y) >= 0.5) || (i >= (end - 1)))
                {
                    this.dataRowForDraw[linesToDrawIdx].X = points[i-1].X;
                    this.dataRowForDraw[linesToDrawIdx].Y = points[i-1].Y;
                    linesToDrawIdx++;
                    status += i - status - 1;
                    factor = Double.MaxValue;
                    break;
                }
            }
        }//eow

        try
        {
	    int offset;
	    // Shifts every kept point right by TraceOffset converted to pixels; drawLiveContent asks
	    // for this on the primary well trace while TraceMoving is set.
	    if (withOffset)
	    {
		offset = convertTimeInPixel(traceOffset);
		for (int idx = 0; idx < linesToDrawIdx; idx++)
		{
		    this.dataRowForDraw[idx].X += offset;
		}
	    }

	    // DrawLines draws every point of the array it gets, so the kept points are copied into an
	    // array of exactly that length.
	    Point[] linesToDrawFinalPtr = new Point[linesToDrawIdx];
            Array.Copy(dataRowForDraw, 0, linesToDrawFinalPtr, 0, linesToDrawIdx);
            g.DrawLines(pen, linesToDrawFinalPtr);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Renders the whole scene into a new bitmap of the plot size and saves it to the stream in the
    /// given format. Any save error is logged and not rethrown.
    /// </summary>
    public void generateTraceAsPicture(Stream outputStream, ImageFormat format)
    {
        System.Drawing.Bitmap pictureDraw = new System.Drawing.Bitmap(this.Size.Width, this.Size.Height);
        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(pictureDraw);

        // drawLiveContent checks this bit and skips the cursor strip buffer.
        this.drawFlags |= GraphicalTracePlotter.DRAW_DRAW_ALL_IN_ONE;

        if (this.cfc == null) this.cfc = new CaptionFlagCalculator(this.Size);
        this.cfc.reset(2);
        this.drawBackground(g);
        this.drawStaticContent(g);
        this.drawLiveContent(g);

        try
        {
            pictureDraw.Save(outputStream, format);
            TraceMonitor.Debug("picture created");
        }
        catch (Exception exc)
        {
            TraceMonitor.Write(exc.Message);
            TraceMonitor.LogException(exc);
        }
        g = null; pictureDraw = null;
        GC.Collect();
    }

    /// <summary>
    /// Fills the plot with the background color, writes BackgroundMsg in orange in the top half
    /// (centered, or from the top-left when it is wider than the plot), and draws a grey line at
    /// mid-height.
    /// </summary>
    private void drawBackground(Graphics g)
    {
        int startX = 0;
        int width = this.Size.Width;
        g.FillRectangle(this.sb_background, new Rectangle(startX, 0, (width - startX), this.Size.Height));

        if (BackgroundMsg != null && BackgroundMsg.Trim().Length > 0)
        {
            System.Drawing.Font font = SettingsSingleton.getInstance().getInfoFont;
            System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
            stringFormat.Alignment = System.Drawing.StringAlignment.Center;// for horizontal position LineAlignment for vertical position
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

            System.Drawing.SizeF textSize = g.MeasureString(BackgroundMsg, font);

            var textWidth = Convert.ToInt32(textSize.Width);
            if (textWidth > Size.Width)
            {
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Near;
            }


            System.Drawing.RectangleF textOut = new System.Drawing.RectangleF(
                0,
                0,
                Size.Width / 1,
                Size.Height / 2
            );

            g.DrawString(
                BackgroundMsg,
                font,
                new SolidBrush(Color.Orange),
                textOut,
                stringFormat
            );
        }

        g.DrawLine(new System.Drawing.Pen(this.cl_zeroline, 2), startX, this.Size.Height / 2, width, this.Size.Height / 2);

    }

    /// <summary>
    /// Clears the whole background, thins the points from index 0 into a list, and draws them. If
    /// the cable end lies in the view, a blue vertical line marks it. Example: start 1000, width
    /// 4000, cable end 2000 and an 800-pixel plot put the line at x 200.
    /// </summary>
    private void drawTracePartial(System.Drawing.Graphics g, System.Drawing.Pen pen, System.Drawing.Point[] points)
    {
        this.drawBackground(g);
        if (points == null) return;

        double factor = Double.MaxValue;
        double height = 0.0;

        System.Collections.Generic.List<Point> pointsToDraw = new System.Collections.Generic.List<Point>();
        pointsToDraw.Add(new System.Drawing.Point(points[0].X, points[0].Y));

        int status = 0;
        int end = points.Length - 1;
        while (status < end - 1)
        {
            if (factor == Double.MaxValue)
            {
                height = points[status + 1].Y - points[status].Y;
                factor = (height == 0) ? 0 : (points[status + 1].X - points[status].X) / height;
            }
            for (int i = status + 2; i <= end; i++)
            {
                double newValue = points[status].Y + (i - status) * factor;
			   if ((Math.Abs(newValue - points[i].Y) >= 0.5 ) || (i >= (end - 1)))
                {
                    pointsToDraw.Add(new Point(points[i - 1].X, points[i - 1].Y));
                    status += i - status - 1;
                    factor = Double.MaxValue;
                    break;
                }
            }
        }
        try
        {
            g.DrawLines(pen, pointsToDraw.ToArray());
        }
        catch (System.Exception)
        {
        }

        if (cableEnd >= ViewPos1.Start && cableEnd <= ViewPos1.Start + ViewPos1.Width)
        {
            int endPosX = (int)Math.Round(((cableEnd - ViewPos1.Start) * Size.Width / ViewPos1.Width));
            g.DrawLine(p_blue, endPosX, 0, endPosX, Size.Height);
        }
    }

    /// <summary>
    /// Each thinned segment is drawn as its own line, with Y measured upward from mid-height and
    /// scaled by scaleF. Example: height 400 and Y 40 give 200 - 35 = 165. The optional clearing
    /// covers only the columns between the first and last point.
    /// </summary>
    private void drawTracePartialOwn(Graphics g, Pen pen, Point[] points, bool clearBackground)
    {
        if (clearBackground)
        {
            int startX = points[0].X;
            int width = points[points.Length - 1].X;
            g.FillRectangle(this.sb_background, new Rectangle(startX, 0, width - startX - 1, this.Size.Height));
            g.DrawLine(new System.Drawing.Pen(this.cl_zeroline, 2), startX, this.Size.Height / 2, width, this.Size.Height / 2);
        }
        double factor = Double.MaxValue;
        double height = 0.0;

        int status = 0;
        int end = points.Length - 1;
        while (status < end - 1)
        {
            if (factor == Double.MaxValue)
            {
                height = points[status + 1].Y - points[status].Y;
                factor = (height == 0) ? 0 : (points[status + 1].X - points[status].X) / height;
            }
            for (int i = status + 2; i <= end; i++)
            {
                double newValue = points[status].Y + (i - status) * factor;
				if ((Math.Abs(newValue - points[i].Y) >= 0.5 ) || (i >= (end - 1)))
                {
                    int x0 = points[status].X;
                    int y0 = this.Size.Height / 2 - (int)(points[status].Y * this.scaleF);
                    int x1 = points[i - 1].X;
                    int y1 = this.Size.Height / 2 - (int)(points[i - 1].Y * this.scaleF);
                    g.DrawLine(pen, x0, y0, x1, y1);
                    status += i - status - 1;
                    factor = Double.MaxValue;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rewrites Y in place as (128 - Y) × scaleF; for example 0 becomes 112 and 255 becomes -111.
    /// </summary>
    private void normalize(Point[] points)
    {
        for (int i = 0; i < points.Length; i++)
        {
            points[i].Y = (int)((128 - points[i].Y) * scaleF);
        }
    }

    /// <summary>
    /// Ignored until Size has a width. A full update requests a background redraw, a partial one a
    /// foreground redraw, and changes is raised in either case.
    /// </summary>
    public void TraceBufferUpdated(bool all)
    {
        if (this.Size.Width == 0) return;

        if (all)
        {
            this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
        }
        else
        {
            this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;
        }

        this.changeEvent();
    }

    /// <summary>
    /// When the current trace time is above 81.92, queues a range freshly built from the current
    /// settings with that same trace time as Memory's RequestRange.
    /// </summary>
    public void HandleVisibleRange()
    {
        AbstractRange actualRange = Memory.getInstance().CurrentRange;

        if (actualRange.TraceTimeUSec > 81.92)
        {
            AbstractRange newRange = RangeFactory.createRange(
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType,
                SettingsSingleton.getInstance().UnitSettings.ExtendedRange,
                Memory.getInstance().IsIceMode
                );
            newRange.requestTraceTimeUSec(actualRange.TraceTimeUSec);
            Memory.getInstance().RequestRange = newRange;
        }
    }

    /// <summary>
    /// The low-voltage request makes paint rebuild lowVoltageLayer; otherwise only the fault trace
    /// is redrawn over the existing one. Paint serves both only in one-layer mode.
    /// </summary>
    public void FaultTraceBufferUpdated(bool initializeLVTraces)
    {
        if (this.Size.Width == 0) return;

        if(initializeLVTraces)
        {
            this.drawFlags |= GraphicalTracePlotter.DRAW_LOW_VOLTAGE_LAYER;
        }
        else
        {
            this.drawFlags |= GraphicalTracePlotter.DRAW_FAULT_TRACE_LAYER;
        }
        this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_FOREGROUND;

        this.changeEvent();
    }

    private void drawTrace(Graphics g, Pen pen, Util.TraceData trace)
    {
	drawTrace(g, pen, trace, false);
    }

    /// <summary>
    /// Resamples the trace, then limits drawing to columns backed by filled samples. If the view
    /// runs past the last filled index, StartFilled + StepWidth × Count, the valid end becomes that
    /// index's pixel; for example data filled to 4000 with a view 2000 to 6000 at 0.025 per pixel
    /// gives column 400. VerticalOffset is then added to Y in the valid columns.
    /// </summary>
    private void drawTrace(Graphics g, Pen pen, Util.TraceData trace, bool withOffset)
    {
	if (!trace.Filled) return;

	calculateDataRow(trace.TraceBuffer, trace.StepWidth, trace.StartFilled, trace.Count);

        dataRowToDraw_validStart = 0;
        dataRowToDraw_validEnd = dataRowToDraw.Length;
        if ((this.ViewPos1.Start + this.ViewPos1.Width) > (trace.StartFilled + trace.StepWidth * trace.Count))
        {
            dataRowToDraw_validEnd = this.convertTimeInPixel(this.convertBufIdxInTime(trace.StartFilled + trace.StepWidth * trace.Count - this.ViewPos1.Start));
        }
        if(dataRowToDraw_validEnd > dataRowToDraw.Length)
        {
            dataRowToDraw_validEnd = dataRowToDraw.Length;
        }
        for (int i = dataRowToDraw_validStart; i < dataRowToDraw_validEnd; i++)
        {
            dataRowToDraw[i].Y += trace.VerticalOffset;
        }
	this.drawSingleTrace_withoutUnsafe(g, pen, dataRowToDraw, withOffset);
    }

    /// <summary>
    /// Writes one Y per pixel column for the current view. factor is buffer indices per pixel
    /// divided by stepWidth: at 1 or above, several stored samples fall in each column and are
    /// combined through a pointer; below 1, stored samples are spread over several columns.
    /// Exceptions are logged and swallowed, leaving the previous Y values in place.
    /// </summary>
    private unsafe void calculateDataRow(byte[] traceBuffer, byte stepWidth,int startFilled, int count)
    {
        try
        {
            int width = this.Size.Width;
            if(width == 0) return;

            if(dataRowToDraw == null)
            {
                this.dataRowToDraw = this.initializeDataRow(this.Size.Width);
            }

            DateTime now = System.DateTime.Now;
            long time = now.Ticks;

            // Example: width 4000 on 800 pixels with stepWidth 1 gives 5.0, the combining path;
            // width 400 gives 0.5, the spreading path.
            double factor = (this.ViewPos1.Width / (double)this.Size.Width) / stepWidth;
            double height = this.Size.Height;
	    // Raw values are bytes, so one unit is Size.Height / 256 pixels; on a 400-pixel plot a
	    // value of 128 lands at y 200.
	    height /= 256;

	    int start = (int)this.ViewPos1.Start;
            int end = (int)(start + this.ViewPos1.Width);

            // Start is moved down to the stepWidth grid that begins at startFilled (one step up
            // instead if it would fall below 0), and end is
            // moved up to a multiple of stepWidth. startIdx and endIdx hold how far each edge
            // moved. Example: start 103, startFilled 1, stepWidth 4 gives start 101 and startIdx
            // 2.
            int startIdx = start;
            int endIdx = end;


            while(((start - startFilled) % stepWidth) != 0) start--;
            if (start < 0) start += stepWidth;
	    while((end % stepWidth) != 0) end++;
            endIdx = end - endIdx;
            startIdx -= start;
            TraceMonitor.Debug(String.Format("calculateDataRow: ViewPos1.Start: {0}, stepWidth: {1}, start: {2}, offset: {3}, rest {4}", ViewPos1.Start,stepWidth, this.start, startIdx, endIdx));

           if(factor >= 1.0)
            {
		    unsafe
                    {
			    fixed(byte *traceBufferPtr = traceBuffer)
			    {
				    byte *traceBufferPtr_l = traceBufferPtr + start;

				    fixed(System.Drawing.Point *dataRowToDrawPtr = dataRowToDraw)
				    {
					    System.Drawing.Point *dataRowToDrawPtr_l = dataRowToDrawPtr;
					    int status = 0;
					    int end2 = dataRowToDraw.Length;
					    while(status < end2)
					    {
						    // Stops once the sample offset passes the range size; columns after
						    // that keep their earlier Y values.
						    if(status * stepWidth > this.TdrRangeSize) break;
						    dataRowToDrawPtr_l->Y = (int)(this.Size.Height - (Util.avgValueFittFEqualGreaterThan1(traceBufferPtr_l, status, stepWidth, factor)
							    * height));
						    dataRowToDrawPtr_l++;
						    status++;
					    }//eow
				    }//eof
			    }//eou
		    }
            }
            else
            {
                //lowerSideFit
                double[] subarray = new double[(end - start)/stepWidth];
                // Samples are read from a zero-padded copy that is at least as long as the buffer
                // and at least as long as start + end × stepWidth, so indices past the stored data
                // read as 0.
                byte[] copyTCF;
                if(traceBuffer.Length < (end * stepWidth )){
                    copyTCF = new byte[start + (end * stepWidth)];
                }else{
                    copyTCF = new byte[traceBuffer.Length];
                }
                Array.Copy(traceBuffer, copyTCF, traceBuffer.Length);

                for(int i = 0; i < subarray.Length; i++)
                {
                    subarray[i] = copyTCF[start + i * stepWidth];
                }
            TraceMonitor.Debug(String.Format("calculateDataRow: dataRow.Length: {0}, viewPos.Width: {1}, stepWidth: {2}, subarray.Length {3}", dataRowToDraw.Length, ViewPos1.Width, stepWidth, subarray.Length));
                // Fills dataRowToDraw's Y values from the collected samples, given how far the
                // start and end were moved onto the step grid.
                Util.avgValueFittFLowerThan1(dataRowToDraw, ref subarray, stepWidth, endIdx, startIdx);

		unsafe
		{
		    fixed(System.Drawing.Point *dataRowToDrawPtr_1 = dataRowToDraw)
		    {
			System.Drawing.Point *dataRowToDrawPtr_l = dataRowToDrawPtr_1;
			System.Drawing.Point *dataRowToDrawPtr_l1 = dataRowToDrawPtr_1;
			int status = 0;
			int end2 = dataRowToDraw.Length;
			while(status < end2)
			{
			    // Turns the fitted value into a screen Y with the same scale as the other path,
			    // and keeps it at least 1 so the line stays below the top edge; l1 reads the same
			    // element as l.
			    dataRowToDrawPtr_l->Y = (int)(this.Size.Height - (dataRowToDrawPtr_l1->Y * height));
                if(dataRowToDrawPtr_l->Y < 1){
                    dataRowToDrawPtr_l->Y = 1;
                }

			    dataRowToDrawPtr_l++;
			    if(dataRowToDrawPtr_l1 < dataRowToDrawPtr_1 + dataRowToDraw.Length -1)dataRowToDrawPtr_l1++;
			    status++;
			}//eow
		    }//eof
		}//eou
	    }
	}
	catch (System.Exception exc) { TraceMonitor.LogException(exc); }
    }

    /// <summary>
    /// Builds a point row whose X equals the index and whose Y is 0; for example length 3 gives
    /// (0,0), (1,0), (2,0).
    /// </summary>
    private unsafe System.Drawing.Point[] initializeDataRow(int length)
    {
        System.Drawing.Point[] dataRow = new System.Drawing.Point[length];
        unsafe
        {
            fixed(System.Drawing.Point *dataRowPtr = dataRow)
            {
                System.Drawing.Point *dataRowPtr_l = dataRowPtr;
                int status = 0;
                while(status < length)
                {
		    (*dataRowPtr_l).X = status;
		    (*dataRowPtr_l).Y = 0;
                    dataRowPtr_l++;
                    status++;
                }//eow
            }//eof
        }//eou
        return dataRow;
    }

    /// <summary>
    /// The getter takes a snapshot with a cloned window. The setter writes positions and the zoom
    /// factor straight to the fields, bypassing clamps, animation and window recomputation, adopts
    /// the given ViewPos object itself, clears the pending glide offset, and raises changes. A null
    /// value is ignored.
    /// </summary>
    public Setup PlotterSettings
    {
        get
        {
            Setup settings = new Setup();
            settings.ZoomFactor = this.ZoomFactor;
            settings.ViewPos = this.ViewPos1.clone();
            settings.CursorOnePos = this.CursorOnePos;
            settings.CursorOneEnabled = this.CursorOneEnabled;
            settings.CursorTwoPos = this.CursorTwoPos;
            settings.CursorTwoEnabled = this.CursorTwoEnabled;
            settings.CableEndPos = this.CableEnd;
            settings.CableEndTyp = this.CableEndTyp;
            settings.CableEndEnabled = this.CableEndEnabled;
            settings.FaultAtPos = this.FaultAtPos;
            settings.FaultEnabled = this.FaultEnabled;
            settings.ZeroPointPos = this.ZeroPointPos;
            settings.ZeroPointEnabled = this.ZeroPointEnabled;
            settings.ICEMode = this.ICEMode;

            settings.MeasuringUnit = this.LengthConverter.MeasuringUnit;
            settings.RateUnit = this.LengthConverter.RateFactor;
            settings.RateFactor = this.LengthConverter.RateFactorValue;

            return settings;
        }

        set
        {
            if (value == null) return;
            this.currentZoomFactor = value.ZoomFactor;
            this.ViewPos1 = value.ViewPos;
            this.cursorOnePos = value.CursorOnePos;
            this.CursorOneEnabled = value.CursorOneEnabled;
            this.cursorTwoPos = value.CursorTwoPos;
            this.CursorTwoEnabled = value.CursorTwoEnabled;
            this.FaultAtPos = value.FaultAtPos;
            this.FaultEnabled = value.FaultEnabled;
            this.ICEMode = value.ICEMode;
            this.zeroPointPos = value.ZeroPointPos;
            this.ZeroPointEnabled = value.ZeroPointEnabled;
            this.CursorTwoEnabled = value.CursorTwoEnabled;
            this.cableEnd = value.CableEndPos;
            this.CableEndTyp = value.CableEndTyp;
            this.CableEndEnabled = value.CableEndEnabled;

            if (this.LengthConverter != null)
            {
                this.LengthConverter.MeasuringUnit = value.MeasuringUnit;
                this.LengthConverter.RateFactor = value.RateUnit;
                this.LengthConverter.RateFactorValue = value.RateFactor;
            }
            if(this.cfc != null) this.cfc.reset(5);

            this.offset_cursor = 0.0;
            this.changeEvent();
        }
    }

    /// <summary>
    /// While set, the primary well trace is drawn shifted by TraceOffset; changing it requests a
    /// background redraw and raises changes.
    /// </summary>
    public bool TraceMoving
    {
	get { return (this.drawFlags & GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET) == GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET; }
	set
	{
	    if(value){ this.drawFlags |= GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET; }
	    else if ((this.drawFlags & GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET) == GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET)
	    { this.drawFlags ^= GraphicalTracePlotter.DRAW_TRACE_WITH_OFFSET; }
	    this.drawFlags |= GraphicalTracePlotter.DRAW_REDRAW_BACKGROUND;
	    this.changeEvent();
	}
    }

    double traceOffset = 0.0;
    /// <summary>
    /// Held in time units and converted to pixels at draw time. Setting it raises changes but sets
    /// no redraw bit.
    /// </summary>
    public double TraceOffset
    {
	get { return traceOffset; }
	set
	{
	    this.traceOffset = value;
	    this.changeEvent();
	}
    }
}
}
