using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using etray_analyze;
using etray_core.Capture;

namespace etray_core.MeasuringMethods
{
    /// <summary>
    /// Declarations of the fields, constants and properties that the other pieces of
    /// MeasuringMethodScreen share, and the constructor. The controls and the hardware access are
    /// created in initializeScreen (MeasuringMethodScreen.Init.cs), the states in
    /// setupMeasuringMethod (MeasuringMethodScreen.States.cs).
    /// </summary>
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        #region button configurations
        /// <summary>
        /// TDR trace on the first run: start the fault trace, open the options or leave.
        /// </summary>
        protected const long BUTTON_DEFAULT_FIRST_RUN =
            (long)Button.START | (long)Button.OPTION_SIMPLE | (long)Button.SMALL_CANCEL;

        /// <summary>
        /// TDR trace after a shot: go on to the next shot, redo the fault trace, open the options
        /// or leave.
        /// </summary>
        protected const long BUTTON_AFTER_FIRST_SHOOT =
            (long)Button.NEXT | (long)Button.SMALL_RETRY | (long)Button.OPTION_SIMPLE | (long)Button.SMALL_CANCEL;

        /// <summary>
        /// TDR trace after a shot when the method is done after the fault trace: OK ends the
        /// method instead of going on.
        /// </summary>
        protected const long BUTTON_AFTER_FIRST_SHOOT_DONE =
            (long)Button.OK | (long)Button.SMALL_RETRY | (long)Button.OPTION_SIMPLE | (long)Button.SMALL_CANCEL;

        /// <summary>
        /// TDR trace on the burn ARM screen after a single shot: OK (preselected by
        /// getButtonConfig), the options or leave.
        /// </summary>
        protected const long BUTTON_AFTER_SINGLE_BURNARM_SHOT =
            (long)Button.OK | (long)Button.OPTION_SIMPLE | (long)Button.SMALL_CANCEL;

        /// <summary>
        /// TDR trace right after the cable end has been confirmed in a TDR-only method: confirm
        /// with OK, adjust with the options or leave.
        /// </summary>
        protected const long BUTTONS_TDR_POST_CONFIRM_CABLE_END =
            (long)Button.OK | (long)Button.OPTION_SIMPLE | (long)Button.SMALL_CANCEL;
        #endregion

        #region states
        protected State START;
        protected State FINISH;
        protected State INITIALIZED;
        protected State LEAVE_TEST;
        /// <summary>
        /// State the method resumes in when the screen is entered again (options panel in manual
        /// multishot mode, TDR trace otherwise); set in setupMeasuringMethod.
        /// </summary>
        protected State STATE_ON_REENTRY;

        protected State ARM_START;
        protected State ARM_SETUP;
        protected State ARM_FINSIHED;

        protected State CALIBRATEN_START;
        protected State CALIBRATED;
        protected State CALIBRATED_NEXT;
        protected State CALIBRATED_FINDTRANSFORMERS;
        protected State SHORT_CABLE;
        protected State OPEN_CABLE;
        protected State UNKNOWN_CABLE;

        protected State TDR_TRACE;
        protected State TDR_TRACE_CALIBRATION_RESULT;
        protected State PREPARE_FAULT_TRACE_OPTIONS_PANEL;
        protected State PREPARE_SELECT_OPTIONS_SCREEN;
        protected State SELECT_OPTION_PANEL;
        protected State FINISH_OPEN_TRACE_MEMORY;

        protected State MEASUREMENT_HV_RELEASE_START;
        protected State MEASUREMENT_HV_RELEASE_BY_AUTOMATIC;
        protected State MEASUREMENT_HV_RELEASE_BY_USER;
        protected State MEASUREMENT_HV_RELEASED;
        protected State MEASUREMENT_TRIGGER_RECEIVED;
        protected State MEASUREMENT_NO_TRIGGER_RECIEVED;
        protected State MEASUREMENT_SHOOTING_RESULT;
        protected State MEASUREMENT_ABORTED;

        protected State FUNC_CURSOR_ONE;
        protected State FUNC_MARKER;
        protected State FUNC_MOVE_CABLE_END;
        protected State FUNC_MOVE_ZERO_POINT;
        protected State FUNC_RESET_ZERO_POINT;
        protected State FUNC_MOVE_TRACE_Y;
        protected State FUNC_ZOOM_IN_OUT;
        protected State FUNC_FAULT_TRACE_SELECTION;
        protected State FUNC_GAIN;
        protected State FUNC_PULSEWIDTH;
        protected State FUNC_DELAYTIME;
        protected State FUNC_CHANGE_RATE_FACTOR;
        protected State FUNC_CHANGE_RATE_FACTOR_BY_CABLELIST;
        protected State FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN;
        protected State FUNC_DISABLE_LIVECAPTURING;
        protected State FUNC_ENABLE_LIVECAPTURING;
        protected State FUNC_HOLD_TRACE;
        protected State FUNC_STORE_CURRENT_TRACE;
        protected State FUNC_FIND_TRANSFORMERS;
        protected State FUNC_CHANGE_TRANSFORMER_SENSITIVITY;
        protected State FUNC_ENABLE_TEXT_TRACEVIEW;
        protected State FUNC_FULLTRACE2USB;
        protected State FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH;
        protected State FUNC_FIND_OPTGAIN_ATPOINT;
        protected State FUNC_REOPEN_TRACE;
        protected State FUNC_TRACE_MEMORY;
        #endregion

        #region controls
        /// <summary>
        /// The trace plotter; created once and reused when the screen is initialised again.
        /// </summary>
        protected TracePlotterPictureBox tp;

        /// <summary>
        /// Progress bar shown instead of the plotter while users below operator level wait for a
        /// calibration or a search.
        /// </summary>
        protected AnimatedProgressBar apb;

        protected SelectableImageLabel okLabel;
        protected SelectableImageLabel startLabel;
        protected SelectableImageLabel nextLabel;
        protected SelectableImageLabel cancelLabel;
        protected SelectableImageLabel retryLabel;
        protected SelectableImageLabel smallCancelLabel;
        protected SelectableImageLabel smallRetryLabel;
        protected SelectableImageLabel smallOptionSimpleLabel;
        protected SelectableImageLabel smallAutomaticLabel;

        /// <summary>
        /// Red text above the buttons while the HV is released or discharged.
        /// </summary>
        protected TextLabel shootingLabel;

        /// <summary>
        /// Intermediate calibration status lines for operators; created on first use.
        /// </summary>
        protected TextLabel IntermStatus1st;
        protected TextLabel IntermStatus2nd;

        /// <summary>
        /// Message shown while a full trace with the best values is written to USB; created on
        /// first use.
        /// </summary>
        protected Label ftBestValuesCapturedMessage;
        #endregion

        #region hardware and trace data
        protected HardwareController hw;
        protected ITraceDataSource traceDataSource;
        protected ITraceDataCollectionSource faultTraceSource;
        protected TraceContainer traceContainer;
        protected IAnalyzer analyzer;
        protected AbstractGain _gain;
        protected AbstractRange _range;
        protected IFaultTraceIteratorStrategy faultTraceIteratorStrategy;

        /// <summary>
        /// The plotter's converter, so captions and plotter show lengths in the same unit and
        /// with the same rate factor.
        /// </summary>
        protected LengthConverter lengthConverter
        {
            get { return this.tp.LengthConverter; }
        }

        /// <summary>
        /// Wrappers that let the up and down keys move the plotter item of the current cursor
        /// function.
        /// </summary>
        protected Dictionary<State, FunctionTraceplotterAccessWrapper> functionTPAccessWrapper;

        /// <summary>
        /// Plotter setup saved when a cursor function is entered, restored when it is left.
        /// </summary>
        protected GraphicalTracePlotter.Setup tracePlotterSetup;
        #endregion

        #region measurement state
        /// <summary>
        /// State handed over by the screen that opened this one (KEY_MEASURING_SETTINGS), null on
        /// a fresh start.
        /// </summary>
        protected LocateScreenState locateScreenState;
        protected Util.HipotResult hipotResult;
        protected CalibrationResult calibrationResult;
        protected FaultPosition lastFaultPosition;

        /// <summary>
        /// Cause of an abort recorded by the screen itself. SC_RESERVE4 means none, and the cause
        /// reported by the hardware is shown instead.
        /// </summary>
        protected Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;

        protected bool firstMeasurementRun = true;
        protected bool lastMeasurementRunNoTrigger;
        protected bool shootReleased;
        protected bool liveCaptureEnabled;
        protected bool reopenMode;
        protected bool cableEndMoved;
        protected bool inConfirmCableEndStep;
        protected bool justTDRCableEndConfirmed;
        protected bool transformerSearchRealized;
        protected bool searchTransformersWithChangedSetup;
        protected int transformerSensibility;

        /// <summary>
        /// Set by the sectionalizing screens: the locate runs section by section.
        /// </summary>
        protected bool executeSectionalizing;

        /// <summary>
        /// The method ends after the fault trace (OK instead of NEXT after a shot).
        /// </summary>
        protected bool doneAfterFaultTrace;

        /// <summary>
        /// Only TDR, no fault trace (set by the TDR-only screens).
        /// </summary>
        protected bool tdrOnly;

        /// <summary>
        /// A zoom change sends a new capture command (set by screens that capture live while
        /// zooming).
        /// </summary>
        protected bool canRemeasure = true;

        /// <summary>
        /// Calibration stops after every step for the operator to confirm.
        /// </summary>
        protected bool confirmEverySingleStep;

        /// <summary>
        /// Preselect the default button once the TDR trace has been shown for a while.
        /// </summary>
        protected bool selectAutomaticStart;

        /// <summary>
        /// The last key release came from the option panel.
        /// </summary>
        protected bool fromSelectOptionPanel;

        /// <summary>
        /// The option panel currently shows the rate factor choices.
        /// </summary>
        protected bool setupChangeRateFactorNavigation;

        /// <summary>
        /// Selected entry of the option panel, kept between visits.
        /// </summary>
        protected int indexSelectOptionPanelSelectedOption;

        /// <summary>
        /// Last calibration range the view was zoomed to, so it is only re-zoomed on a change.
        /// </summary>
        protected int lastItermRange;
        #endregion

        #region cursor movement
        /// <summary>
        /// Direction of the last cursor move, times 5.
        /// </summary>
        protected int lastDirection;

        /// <summary>
        /// Tick times of the last three cursor moves, newest first.
        /// </summary>
        protected long lastEvent;
        protected long secondLastEvent;
        protected long thirdLastEvent;

        /// <summary>
        /// Number of quick successive key presses, used to accelerate the cursor.
        /// </summary>
        protected int touched;
        #endregion

        #region option icon layout
        /// <summary>
        /// Index of the first option icon drawn on the left of OK.
        /// </summary>
        protected int firstLeftIcon;

        /// <summary>
        /// First icon slot in use, counted from the left end of the button bar.
        /// </summary>
        protected int firstUsedPosition;

        /// <summary>
        /// Index of the last option icon left of OK; -1 puts all icons on the right.
        /// </summary>
        protected int okPosition;

        /// <summary>
        /// Icon slots left of OK for the current display, board and TDR mode.
        /// </summary>
        protected int NUM_ICONS_LEFT_OF_OK
        {
            get { return getNavigationIconPosition().getNumberOfIconsLeftOfCenter(); }
        }

        /// <summary>
        /// Icon slots right of OK for the current display, board and TDR mode.
        /// </summary>
        protected int NUM_ICONS_RIGHT_OF_OK
        {
            get { return getNavigationIconPosition().getNumberOfIconsRightOfCenter(); }
        }

        /// <summary>
        /// Width in pixels of one icon slot: the display width shared by OK and all icon slots.
        /// For example, 800 pixels and 3 + 3 slots give 800 / 7 = 114.
        /// </summary>
        protected int iconSpace
        {
            get
            {
                return Screen.getSettings().DisplaySize.Width / (NUM_ICONS_LEFT_OF_OK + NUM_ICONS_RIGHT_OF_OK + 1);
            }
        }

        private INavigationIconPosition getNavigationIconPosition()
        {
            return NavigationFactory.createNavigationIconPosition(Screen.getSettings().DisplaySize.Width,
                                                                  Screen.getSettings().UnitSettings.CaptureBoardType,
                                                                  Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode));
        }
        #endregion

        public MeasuringMethodScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
            this.liveCaptureEnabled = Const.LiveCapteringByDefaultEnabled;
        }
    }
}
