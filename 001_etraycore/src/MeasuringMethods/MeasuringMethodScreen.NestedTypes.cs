/*
 * Keeps the keys under which measuring-method values are exchanged between screens, and the helper
 * types the measuring screen builds on: option icons, marker access wrappers over the trace
 * plotter, event arguments, a persisted screen-state snapshot and State subclasses that carry
 * extra data. The private handlers below are transition steps that return AGAIN while their
 * condition is unmet and NEXT once it holds. They use ta.isFirstRun to act once per step and
 * ta.Since to measure waiting time. They share the screen's hardware object hw, the plotter tp,
 * shootingLabel and the flags fromSelectOptionPanel and currentlyPressed.
 */
using etray_analyze;
using etray_core.gui.screen;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace etray_core.MeasuringMethods
{
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {

        /// <summary>
        /// Keys for values stored in a ScreenKeyValueMap. KEY_MEASURING_SETTINGS carries the result
        /// of getScreenState() when CleanupHandlerState leaves the screen.
        /// </summary>
        public static string KEY_MEASURING_SETTINGS = "measuringmethod.settings";
        public static string KEY_SELECTED_OPTION = "measuringmethod.selectedoption";
        public static string KEY_MEASURING_METHOD = "measuringmethod.method";

        public static string KEY_CHARGED_UP = "measuringmethod.charged.up";

        public static string KEY_CHARGED_UP_MEASUREMENT = "measuringmethod.charged.measuerment";

        public static string KEY_CHARGED_UP_ABORTED = "measuringmethod.measurment.chargedup.aborted";
        public static string KEY_CHARGED_UP_ABORTED_BY = "measuringmethod.measurment.chargedup.aborted.by";

        public static string KEY_SECTIONALIZING_MODE = "measuringmethod.sectionalizing";

        public static string KEY_HIPOT_INFORMATION = "measuringmethod.hipot.information";

        public static string KEY_ABORTED_LOW_BATTERY = "Battery.TooLowForHVPS";
        public static string KEY_HVPS_ABORTED = "System.HVPS.Aborted";

        /// <summary>
        /// None is the first member, so a default HVPSAbortReason value (for example an unset
        /// field) reads as None.
        /// </summary>
        public enum HVPSAbortReason
        {
            None,
            HVPSOvertemp
        };

        #region classes
        /// <summary>
        /// One entry of a SelectOptionState.OptionList: the icon shown, its description text and
        /// the Button value that stands for choosing it.
        /// </summary>
        public class OptionIcon
        {
            /// <summary>
            /// Icon
            /// </summary>
            public SelectableImageLabel Icon { get; set; }
            /// <summary>
            /// Beschreibung
            /// </summary>
            public String Description { get; set; }
            /// <summary>
            /// Welche Aktion bei Auswahl
            /// </summary>
            public Button Button { get; set; }
        }

        /// <summary>
        /// Gives one marker on a TracePlotterPictureBox a common shape: movability checks, a
        /// position getter and setter, a display name and a cursor type. Code can then move any
        /// marker without knowing which plotter properties back it. Each subclass maps these calls
        /// onto one marker's properties of the shared plotter.
        /// </summary>
        protected abstract class FunctionTraceplotterAccessWrapper
        {
            /// <summary>
            /// The plotter is passed in and only referenced, so every wrapper built on the same
            /// plotter reads and writes the same marker positions.
            /// </summary>
            protected TracePlotterPictureBox tp;


            public FunctionTraceplotterAccessWrapper(TracePlotterPictureBox tp)
            {
                this.tp = tp;
            }

            public abstract bool isMoveLeftPossible();
            public abstract bool isMoveRightPossible();
            public abstract double GetPos();
            public abstract void SetPos(double value);
            public abstract String getName();
            public abstract TracePlotterPictureBox.Cursor getCursorTyp();

            /// <summary>
            /// Starts false. ZeroPointAccessWrapper switches it on in its constructor, and the
            /// public setter can change it on any wrapper afterwards.
            /// </summary>
            private bool superFine = false;
            public bool SuperFine
            {
                get { return superFine; }
                set { superFine = value; }
            }
        }

        /// <summary>
        /// Backs the first cursor with the CursorOne* properties of the plotter and names it
        /// "Cursor".
        /// </summary>
        protected class CursorOneAccessWrapper : FunctionTraceplotterAccessWrapper
        {
            public CursorOneAccessWrapper(TracePlotterPictureBox tp)
                : base(tp)
            {
            }
            public override bool isMoveLeftPossible()
            {
                return tp.CursorOneMoveLeftPossible;
            }

            public override bool isMoveRightPossible()
            {
                return tp.CursorOneMoveRightPossible;
            }

            public override double GetPos()
            {
                return tp.CursorOnePos;
            }

            public override void SetPos(double value)
            {
                tp.CursorOnePos = value;
            }

            public override String getName()
            {
                return "Cursor";
            }

            public override TracePlotterPictureBox.Cursor getCursorTyp()
            {
                return TracePlotterPictureBox.Cursor.CURSOR;
            }
        }

        /// <summary>
        /// Reports the same Cursor.CURSOR type as the first cursor, so getCursorTyp alone cannot
        /// tell the two apart; only getName ("Cursor" vs "Cursor 2") and the backing properties
        /// differ.
        /// </summary>
        protected class CursorTwoAccessWrapper : FunctionTraceplotterAccessWrapper
        {
            public CursorTwoAccessWrapper(TracePlotterPictureBox tp)
                : base(tp)
            {
            }
            public override bool isMoveLeftPossible()
            {
                return tp.CursorTwoMoveLeftPossible;
            }

            public override bool isMoveRightPossible()
            {
                return tp.CursorTwoMoveRightPossible;
            }

            public override double GetPos()
            {
                return tp.CursorTwoPos;
            }

            public override void SetPos(double value)
            {
                tp.CursorTwoPos = value;
            }

            public override String getName()
            {
                return "Cursor 2";
            }

            public override TracePlotterPictureBox.Cursor getCursorTyp()
            {
                return TracePlotterPictureBox.Cursor.CURSOR;
            }
        }

        /// <summary>
        /// Backs the cable-end marker. Unlike the cursor wrappers, its SetPos also changes
        /// CableEndTyp, so reading GetPos after a move returns the new position while the end type
        /// stays NoCable.
        /// </summary>
        protected class CableEndAccessWrapper : FunctionTraceplotterAccessWrapper
        {
            public CableEndAccessWrapper(TracePlotterPictureBox tp)
                : base(tp)
            {
            }
            public override bool isMoveLeftPossible()
            {
                return tp.CableendMoveLeftPossible;
            }

            public override bool isMoveRightPossible()
            {
                return tp.CableendMoveRightPossible;
            }

            public override double GetPos()
            {
                return tp.CableEndPos;
            }

            /// <summary>
            /// Marks the cable end type as NoCable (not found by the analysis) before setting the
            /// position, so every move made through this wrapper counts as a manual placement.
            /// </summary>
            public override void SetPos(double value)
            {
                tp.CableEndTyp = CableEnd.NoCable;
                tp.CableEndPos = value;
            }

            public override String getName()
            {
                return "Move cableend";
            }

            public override TracePlotterPictureBox.Cursor getCursorTyp()
            {
                return TracePlotterPictureBox.Cursor.CABLEEND;
            }
        }

        /// <summary>
        /// Backs the zero-point marker and reports the ZEROPOINT cursor type.
        /// </summary>
        protected class ZeroPointAccessWrapper : FunctionTraceplotterAccessWrapper
        {
            public ZeroPointAccessWrapper(TracePlotterPictureBox tp)
                : base(tp)
            {
                // Set through the property rather than by override, so the flag holds from
                // construction but can still be cleared later.
                SuperFine = true;
            }
            public override bool isMoveLeftPossible()
            {
                return tp.ZeroPointMoveLeftPossible;
            }

            public override bool isMoveRightPossible()
            {
                return tp.ZeroPointMoveRightPossible;
            }

            public override double GetPos()
            {
                return tp.ZeroPointPos;
            }

            public override void SetPos(double value)
            {
                tp.ZeroPointPos = value;
            }

            public override String getName()
            {
                return "Move zeropoint";
            }

            public override TracePlotterPictureBox.Cursor getCursorTyp()
            {
                return TracePlotterPictureBox.Cursor.ZEROPOINT;
            }

        }

        /// <summary>
        /// Adds no members; only its type marks the event as leaving the measurement.
        /// </summary>
        public class LeaveMeasurmentEventArgs : ScreenEventArgs
        {
        }


        /// <summary>
        /// Arguments for leaving or switching from the measurement screen. Both constructors leave
        /// SelectedFunction at its default value, so it must be assigned separately when needed.
        /// </summary>
        public class MeasurmentScreenEventArgs : ScreenEventArgs
        {
            public MeasurmentScreenEventArgs()
            {
            }

            /// <summary>
            /// lastState may be null, as CleanupHandlerState passes it.
            /// </summary>
            public MeasurmentScreenEventArgs(Button field, State lastState)
            {
                this.ChosenItem = field;
                this.LastState = lastState;
            }

            public Button ChosenItem { get; set; }
            public State LastState { get; set; }

            public Const.Option SelectedFunction { get; set; }
        }


        /// <summary>
        /// Snapshot of the locate screen's working data: trace container, plotter setup, gain and
        /// search settings, and flags about reopened traces and measurement runs.
        /// </summary>
        public class LocateScreenState : ScreenStatePersistenz
        {
            public TraceContainer TraceContainer
            {
                get;
                set;
            }

            public GraphicalTracePlotter.Setup TracePlotterSetup { get; set; }

            public byte GainIndex { get; set; }

            public int TransformerSensibility { get; set; }

            public bool TransformerSearchRealized { get; set; }

            public bool InSectionalizingMode { get; set; }

            public bool WorkingOnReopendTrace { get; set; }

            public bool CableEndMoved { get; set; }

            public bool JustTDRCableEndConfirmed { get; set; }

            /// <summary>
            /// Is true only when WorkingOnReopendTrace is set and the container's RawFaultTraceList
            /// is non-null. While WorkingOnReopendTrace is true, TraceContainer has to be set,
            /// because it is dereferenced without a check.
            /// </summary>
            public bool ReopenedTraceWasMultishot
            {
                get
                {
                    if (this.WorkingOnReopendTrace)
                    {
                        if (this.TraceContainer.RawFaultTraceList != null)
                            return true;
                    }
                    return false;
                }
                // The setter discards its value, so assigning this property changes nothing. The
                // result is always recomputed from the two fields above.
                set { }
            }

            public Util.TraceInfo ReopendTrace { get; set; }

            public bool NoTriggerLastRun { get; set; }

            public bool FirstMeasurementRun { get; set; }

            public Util.HipotResult HipotResult { get; set; }

            public CalibrationResult CalibrationResult { get; set; }

            public bool LiveCapteringEnabled { get; set; }


            public bool ShootReleased { get; set; }

            public bool SearchTransformersWithChangedSetup { get; set; }


            /// <summary>
            /// Decides the checks in order: a reopened trace gives false; a missing container gives
            /// true; a FaultTrace, a SecondaryWellTrace or a non-empty TraceList gives false;
            /// otherwise true. Example: a container with an empty TraceList and no fault or
            /// secondary trace yields true.
            /// </summary>
            public bool isZoomPossible
            {
                get
                {
                    if (this.WorkingOnReopendTrace)
                        return false;

                    if (this.TraceContainer == null)
                        return true;

                    if (this.TraceContainer.FaultTrace != null)
                        return false;
                    if (this.TraceContainer.SecondaryWellTrace != null)
                        return false;
                    if (this.TraceContainer.TraceList != null &&
                        this.TraceContainer.TraceList.Count > 0)
                        return false;

                    return true;
                }
            }

            /// <summary>
            /// Runs the same checks in the same order as isZoomPossible, so the two properties
            /// currently agree in every case. Changing one alone makes zooming and view moving
            /// diverge.
            /// </summary>
            public bool isViewMovePossible
            {
                get
                {
                    if (this.WorkingOnReopendTrace)
                        return false;

                    if (this.TraceContainer == null)
                        return true;

                    if (this.TraceContainer.FaultTrace != null)
                        return false;
                    if (this.TraceContainer.SecondaryWellTrace != null)
                        return false;
                    if (this.TraceContainer.TraceList != null &&
                        this.TraceContainer.TraceList.Count > 0)
                        return false;

                    return true;
                }
            }
        }

        /// <summary>
        /// Locate state plus two ICE-specific flags: whether the trace was modified and whether a
        /// trigger arrived.
        /// </summary>
        public class ICEScreenState : LocateScreenState
        {
            public bool TraceModified { get; set; }

            public bool TriggerReceived { get; set; }
        }

        /// <summary>
        /// A State that also records which SetupFullTrace2USB field was chosen.
        /// </summary>
        public class OptionFullTrace2USB : State
        {
            public OptionFullTrace2USB(string id, enterState enterState)
                : base(id, enterState)
            { }

            public OptionFullTrace2USB(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            { }

            public SetupFullTrace2USB.Field Choice { get; set; }
        }

        /// <summary>
        /// Adds no data; the subclass only gives the trace-move step its own type.
        /// </summary>
        public class MoveTraceYState : State
        {
            public MoveTraceYState(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            { }
        }

        /// <summary>
        /// A State that owns a list of OptionIcon entries, plus callbacks for building and
        /// releasing that list.
        /// </summary>
        public class SelectOptionState : State
        {
            public SelectOptionState()
                : base()
            { }

            public SelectOptionState(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            {
            }

            /// <summary>
            /// The three-argument form passes null as the inState handler.
            /// </summary>
            public SelectOptionState(string id, enterState enterState, leaveState leaveState)
                : this(id, enterState, null, leaveState)
            { }

            public List<OptionIcon> OptionList { get; set; }

            public delegate void InitOptionList();
            public delegate void DisposeOptionList();

            /// <summary>
            /// Public delegate fields that stay null until assigned, so callers must check before
            /// invoking them.
            /// </summary>
            public InitOptionList initOptionList;
            public DisposeOptionList disposeOptionList;
        }

        /// <summary>
        /// A State for a scrolling list. Map links each selectable value to its MenuItem, and
        /// valueSelected is the callback for a chosen value.
        /// </summary>
        public class ShowListState : State
        {
            public delegate void ValueSelected(object o);
            public ValueSelected valueSelected;

            public ShowListState()
                : base()
            { }

            public ShowListState(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            {
            }

            public ShowListState(string id, enterState enterState, leaveState leaveState)
                : this(id, enterState, null, leaveState)
            { }

            /// <summary>
            /// Created with the state and never replaced. Map returns this same dictionary, so
            /// callers fill and clear it in place.
            /// </summary>
            private Dictionary<object, MenuItem> map = new Dictionary<object, MenuItem>();

            public Dictionary<object, MenuItem> Map
            {
                get
                {
                    return this.map;
                }
            }

            /// <summary>
            /// Both key handlers forward to ScrollingItemList, which must be assigned before either
            /// is wired to a key.
            /// </summary>
            public void downPressEvent(Object sender, EventArgs e)
            {
                this.ScrollingItemList.scrollDown();
            }

            public void upPressEvent(Object sender, EventArgs e)
            {
                this.ScrollingItemList.scrollUp();
            }

            public ScrollingItemList ScrollingItemList
            {
                get;
                set;
            }
        }

        public class CursorFunctionState : State
        {
            /// <summary>
            /// Coarse is an alias of Large with the same underlying value, so the two compare
            /// equal.
            /// </summary>
            public enum Resolution { Large, Fine, None, Coarse = Large }

            /// <summary>
            /// Leaves CurRes at the enum default, which is Large because it is the first member,
            /// matching what the other constructors set explicitly.
            /// </summary>
            public CursorFunctionState()
                : base()
            {
            }

            public CursorFunctionState(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            {
                this.CurRes = Resolution.Large;
            }

            public CursorFunctionState(string id, enterState enterState, leaveState leaveState)
                : this(id, enterState, null, leaveState)
            { }

            /// <summary>
            /// Copies the base state through base.clone(ret) and then CurRes. OldCursorPos is not
            /// copied, so a clone starts with 0 there.
            /// </summary>
            public override State clone()
            {
                CursorFunctionState ret = new CursorFunctionState();
                base.clone(ret);
                ret.CurRes = this.CurRes;
                return ret;
            }

            public double OldCursorPos { get; set; }
            public Resolution CurRes { get; set; }
        }

        public class SetupStartMarkerState : State
        {
            public enum InternalState { SHOW_MSG_OPEN_CABLE, SHOW_MSG_ };

            public SetupStartMarkerState()
                : base()
            { }

            public SetupStartMarkerState(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            {
            }

            public SetupStartMarkerState(string id, enterState enterState, leaveState leaveState)
                : this(id, enterState, null, leaveState)
            { }
        }

        /// <summary>
        /// A State that carries the TraceContainerWriter used while its step runs.
        /// </summary>
        public class WorkerFunctionState : State
        {
            public WorkerFunctionState(string id, enterState enterState, inState inState, leaveState leaveState)
                : base(id, enterState, inState, leaveState)
            {
            }

            public WorkerFunctionState(string id, enterState enterState, leaveState leaveState)
                : this(id, enterState, null, leaveState)
            { }

            public Util.TraceContainerWriter TraceContainerWriter { get; set; }
        }
        #endregion

        #region states

        #region locate
        /// <summary>
        /// Brings the high voltage down before the ICE screen proceeds. On the first call it issues
        /// HVOff unless the state is already off or discharging. The state is then read again, so
        /// if HVOff has already taken effect the step ends on that same call. While discharging,
        /// the label shows the discharge message. Unlike HandleWaitingForChargedUp, this wait has
        /// no timeout.
        /// </summary>
        private Transition.TransitionState HandleStartIceScreen(TransitionArgs ta)
        {
            if (hw.State.HVState != Const.HVState.ST_HVOFF
                && hw.State.HVState != Const.HVState.ST_DISCHARGING
                && ta.isFirstRun)
            {
                hw.HVOff();
            }

            // Reset on every call, not only the first, so key state cannot linger while the step
            // repeats.
            this.fromSelectOptionPanel = false;
            this.currentlyPressed = false;

            if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
            {
                this.shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
            }

            if (hw.State.HVState == Const.HVState.ST_HVOFF)
            {
                this.shootingLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            }


            return Transition.TransitionState.AGAIN;

        }

        /// <summary>
        /// Holds the step with AGAIN until Util.lastEventOlderThan reports ta.Since older than 200,
        /// then moves on.
        /// </summary>
        private static Transition.TransitionState WaitForGUIFinishState(TransitionArgs ta)
        {
            if (!Util.lastEventOlderThan(ta.Since, 200))
                return Transition.TransitionState.AGAIN;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Loads the saved plotter settings and trace container from locateScreenState and points
        /// both this.traceContainer and tp.TraceContainer at the same object. It then forces a
        /// first draw. The plotter stays hidden until HandleDoneMoveTrace shows it again.
        /// </summary>
        private Transition.TransitionState HandleSetTraceContainer(TransitionArgs ta)
        {
            this.tp.Visible = false;
            this.tp.PlotterSettings = this.locateScreenState.TracePlotterSetup;
            this.traceContainer = this.locateScreenState.TraceContainer;
            this.tp.TraceContainer = this.traceContainer;
            this.tp.FirstDraw = true;
            this.tp.TraceBufferUpdated();
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Same wait pattern as WaitForGUIFinishState, with a limit of 100 instead of 200.
        /// </summary>
        private static Transition.TransitionState WaitForMoveTraceState(TransitionArgs ta)
        {
            if (!Util.lastEventOlderThan(ta.Since, 100))
                return Transition.TransitionState.AGAIN;

            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState HandleDoneMoveTrace(TransitionArgs ta)
        {
            this.tp.Visible = true;
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region sectionalizing
        /// <summary>
        /// Same HV shutdown, flag reset and discharge display as HandleStartIceScreen. The nested
        /// ifs yield the same HVOff condition: not off, not discharging and first run.
        /// </summary>
        private Transition.TransitionState HandleSetupSectionalizingMarker(TransitionArgs ta)
        {
            if (this.hw.State.HVState != Const.HVState.ST_HVOFF
                && this.hw.State.HVState != Const.HVState.ST_DISCHARGING)
            {
                if (ta.isFirstRun)
                {
                    hw.HVOff();
                }
            }

            this.fromSelectOptionPanel = false;
            this.currentlyPressed = false;

            if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
            {
                this.shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
            }

            if (hw.State.HVState == Const.HVState.ST_HVOFF)
            {
                this.shootingLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            }

            return Transition.TransitionState.AGAIN;

        }

        /// <summary>
        /// Delays the step with AGAIN until ta.Since is older than 200 by Util.lastEventOlderThan.
        /// </summary>
        private static Transition.TransitionState HandleWaitForReadyForShootAfterSectionalizingOff(TransitionArgs ta)
        {
            if (!Util.lastEventOlderThan(ta.Since, 200))
                return Transition.TransitionState.AGAIN;

            return Transition.TransitionState.NEXT;
        }
        #endregion
        #region discharge
        /// <summary>
        /// Waits for HV off like the handlers above, but throws once ta.Since is older than
        /// Const.HVOFF_DISCHARGE_TIMEOUT. The off check comes before the timeout check, so reaching
        /// HV off after the limit still ends with NEXT rather than the exception. This handler does
        /// not reset fromSelectOptionPanel or currentlyPressed.
        /// </summary>
        private Transition.TransitionState HandleWaitingForChargedUp(TransitionArgs ta)
        {
            if (this.hw.State.HVState != Const.HVState.ST_HVOFF
                    && this.hw.State.HVState != Const.HVState.ST_DISCHARGING
                    && ta.isFirstRun)
            {
                hw.HVOff();
            }

            if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
            {
                shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
            }

            if (hw.State.HVState == Const.HVState.ST_HVOFF)
            {
                shootingLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            }

            if (Util.lastEventOlderThan(ta.Since, Const.HVOFF_DISCHARGE_TIMEOUT))
            {
                throw new Exception("Timeout for waiting HVOFF!");
            }

            return Transition.TransitionState.AGAIN;
        }
        #endregion
        #region hipot
        /// <summary>
        /// Returns AGAIN on its first call and NEXT on the following one, so it only delays the
        /// sequence by one extra round.
        /// </summary>
        private static Transition.TransitionState WATState(TransitionArgs ta)
        {
            if (ta.isFirstRun)
                return Transition.TransitionState.AGAIN;

            return Transition.TransitionState.NEXT;
        }
        #endregion
        #region cleanup
        /// <summary>
        /// Leaves the screen. It stops capturing, then packs the current screen state and the
        /// option configuration into a key map. It raises the leave event with OPTION_SIMPLE as the
        /// chosen item and no last state, and always returns NEXT.
        /// </summary>
        private Transition.TransitionState CleanupHandlerState(InStateArgs isa)
        {
            this.disableCapturing(true);
            ScreenKeyValueMap m = new ScreenKeyValueMap();
            m.Add(KEY_MEASURING_SETTINGS, this.getScreenState());
            m.Add(MeasuringMethodSelectOptionScreen.KEY_OPTION_CONFIG, getOptionConfig());
            var vl = new MeasuringMethodScreen.MeasurmentScreenEventArgs(Button.OPTION_SIMPLE, null);
            vl.StatePersistenz = m;
            vl.ScreenKey = this.screenKey;
            vl.ChosenItem = Button.OPTION_SIMPLE;
            this.leaveScreenEvent(vl);
            return Transition.TransitionState.NEXT;
        }
        #endregion

        /// <summary>
        /// Control.Invoke runs setText on the thread that owns apb and blocks the caller until it
        /// finishes, so background code can update the text this way.
        /// </summary>
        private void updateApbSafe(String text)
        {
            this.apb.Invoke(
                new UpdateTextCallback(this.apb.setText),
                new Object[] { text }
            );
        }

        /// <summary>
        /// Same marshalling as updateApbSafe, applied to IntermStatus1st.
        /// </summary>
        private void updateIntermStatus1stSafe(String text)
        {

            this.IntermStatus1st.Invoke(
                new UpdateTextCallback(this.IntermStatus1st.setText),
                new Object[] { text }
            );
        }

        #endregion
    }
}
