/*
 * Enter and leave handlers for the screen's function states, called by the state engine around
 * each state. Most enter handlers set the caption and navigation arrows, show the trace plotter
 * and send a capture command from a builder picked by the unit's capture board type and unit type.
 * Most leave handlers turn navigation off, clear the description and set selectAutomaticStart. The
 * cursor-style states (cable end, zero point, move trace, reset zero point) save
 * tp.PlotterSettings into tracePlotterSetup on enter, then restore it or set it to null on leave,
 * so that field only holds a value between an enter and its leave. Storing a trace runs a writer
 * on a background thread that is polled across repeated runs; the transformer search starts a
 * calibration thread, polls it in the in-state handler and copies its results in the leave
 * handler.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using Settings = etray_core.Settings;
using Calibration = etray_core.Calibration;
using Capture = etray_core.Capture;
using etray_core.Capture;
using etray_core.Screens;
using etray_analyze;

using Resolution = etray_core.MeasuringMethods.MeasuringMethodScreen.CursorFunctionState.Resolution;

namespace etray_core.MeasuringMethods
{
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        #region State FUNC_CABLEEND

        /// <summary>
        /// called on enter state
        /// let the user adjust cable end line 
        /// draws left and right arrow (navigation)
        /// </summary>
        private Transition.TransitionState enterSetupCableendPositionFunctionState(EnterStateArgs esa)
        {
            ((CursorFunctionState)esa.EnteringState).CurRes = Resolution.Large;
            ((CursorFunctionState)esa.EnteringState).OldCursorPos = tp.CableEndEnabled ? tp.CableEndPos : double.MinValue;
            // OldCursorPos was recorded before this clamp, so it keeps the unclamped position, or
            // double.MinValue when the cable end is disabled; after this the cable end is never
            // earlier than the zero point.
            if (tp.CableEndPos < tp.ZeroPointPos)
            {
                tp.CableEndPos = tp.ZeroPointPos;
            }

            // The caption is built for Large resolution, matching the CurRes set on the entering
            // state above.
            CaptionLabel.Text = txtCaptionCableEnd(Resolution.Large);

            // The plotter settings are snapshotted here and kept in tracePlotterSetup until the
            // leave handler sets it back to null.
            tracePlotterSetup = tp.PlotterSettings;

            tp.Visible = true;
            tp.TraceBufferUpdated();
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            // Down moves the cable end left and Up moves it right; each arrow is enabled only when
            // the plotter reports that move is possible.
            getNavigationLabel().EnableDownLabel = tp.CableendMoveLeftPossible;
            getNavigationLabel().EnableUpLabel = tp.CableendMoveRightPossible;

            bool zeroPointIsVisible;
            // When the cable end lies past the right edge of the view, the view is scrolled so its
            // start is 90% of the current time width before the cable end. Example: a view from
            // 100 to 300 gives a width of 200, so 180; with the cable end at 500 the start moves
            // to time 320, and at an unchanged width the cable end lands 90% across.
            if (tp.ViewEndAtTime() < tp.CableEndPos)
            {
                // The flag is true when the view start lies before the zero point, and it is taken
                // before scrolling.
                zeroPointIsVisible = tp.ViewStartAtTime() < tp.ZeroPointPos;
                double currentWidthInTime = (tp.ViewEndAtTime() - tp.ViewStartAtTime()) * 0.9;
                tp.ViewPos.Start =
                    tp.ConvertTimeInBufIdx(tp.CableEndPos - currentWidthInTime);
                // If the view started at or after the zero point before scrolling, the new start
                // is not allowed to move left of the zero point.
                if (!zeroPointIsVisible && tp.ViewStartAtTime() < tp.ZeroPointPos)
                {
                    tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }
                // A buffer index cannot be negative, so a start that computes before the buffer is
                // clamped to 0.
                if (tp.ViewPos.Start < 0)
                {
                    tp.ViewPos.Start = 0;
                }
            }

            // This puts the plotter in cable-end moving mode; the leave handler clears it again.
            tp.CableEndMoving = true;
            // In manual TDR mode on a MULTISHOT board, cableEndMoved is set on entry whether or
            // not the user moves the cursor; the same happens during the confirm-cable-end step
            // below.
            if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                && Const.CaptureBoardType.MULTISHOT == SettingsSingleton.
                getInstance().UnitSettings.CaptureBoardType)
            {
                cableEndMoved = true;
            }

            if (inConfirmCableEndStep)
            {
                cableEndMoved = true;
            }

            // Every capture command in this file comes from a builder picked by board type and
            // unit type, so each command matches the attached hardware.
            Const.CaptureBoardType captureBoardType =
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);

            // The visible range is handled after the view has been repositioned above and before
            // the live-update command is sent.
            tp.HandleVisibleRange();
            // Live updates are requested while the user moves the cable end.
            sendCaptureCMD(builder.TDRLiveUpdate());

            // The description shows the text for the OK button in the entering state.
            descriptionLabel.Text = getButtonDescription(esa.EnteringState, Button.OK);
            
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called on leave state 
        /// cleanup GUI (hide arrow)
        /// </summary>
        private Transition.TransitionState leaveSetupCableendPositionFunctionState(LeaveStateArgs isa)
        {
            // Leaving undoes the GUI set up on entry: the arrows, the description and cable-end
            // moving mode.
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            tp.CableEndMoving = false;
            // The view returns to the one saved on entering; the saved plotter setup is dropped
            // below.
            zoomToBigPictureView();
            // selectAutomaticStart is set, as in most leave handlers of this file.
            selectAutomaticStart = true;
            
            // The snapshot is dropped, so the next cursor state takes a fresh one.
            this.tracePlotterSetup = null;

            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region FUNC_ZEROPOINT

        /// <summary>
        /// called on entering FUNC_ZEROPOINT state - submethod of Levelscreen
        /// let the user adjust the view and the zero point
        /// draws left and right arrow (navigation)
        /// contains code for Big View Mode
        /// </summary>
        private Transition.TransitionState enterSetupZeroPointPositionFunctionState(EnterStateArgs esa)
        {
            ((CursorFunctionState)esa.EnteringState).CurRes = Resolution.Large;
            ((CursorFunctionState)esa.EnteringState).OldCursorPos = tp.ZeroPointPos;

            // The caption is for Large resolution, the same as the CurRes set above.
            CaptionLabel.Text = txtCaptionZeroPoint(Resolution.Large);

            // The snapshot lets the leave handler restore the previous view, moved to the new zero
            // point.
            tracePlotterSetup = tp.PlotterSettings;
            // Whatever the previous zoom, the view starts at buffer index 0 with a width of 200.
            tp.ViewPos.Start = 0;
            tp.ViewPos.Width = 200;

            // Zero-point moving mode stays on until the leave handler clears it; the arrows follow
            // the plotter's move-possible flags.
            tp.ZeroPointMoving = true;
            tp.Visible = true;
            tp.TraceBufferUpdated();
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            getNavigationLabel().EnableDownLabel = tp.ZeroPointMoveLeftPossible;
            getNavigationLabel().EnableUpLabel = tp.ZeroPointMoveRightPossible;

            Const.CaptureBoardType captureBoardType =
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            // Unlike the cable-end state, this one requests a full trace, not live updates.
            sendCaptureCMD(builder.TDRFullTrace());
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called on leav state FUNC_ZEROPOINT - submethod of Levelscreen
        /// hide left and right arrow
        /// save zero point position to memory
        /// </summary>
        private Transition.TransitionState leaveSetupZeroPointPositionFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            tp.ZeroPointMoving = false;
            // The zero point is persisted to memory on every leave, changed or not.
            getMemory().ZeroPoint = tp.ZeroPointPos;
            // There are three outcomes. With the cable end enabled and the zero point moved away
            // from its position on entry, the view zooms automatically to the cable end.
            // Otherwise, if a snapshot exists, it is restored with the new zero point. Without a
            // snapshot, the view also zooms to the cable end. Example: cable end enabled and zero
            // point unchanged leads to the snapshot branch.
            if (tp.CableEndEnabled && ((CursorFunctionState)lsa.LeavingState).OldCursorPos != tp.ZeroPointPos)
            {
                  zoomAutomaticToCableend();
            }
            else if (tracePlotterSetup != null)
            {
                this.tracePlotterSetup.ZeroPointPos = tp.ZeroPointPos;
                // The restored view starts at the buffer index of the new zero point, so the zero
                // point sits at the left edge.
                this.tracePlotterSetup.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                tp.PlotterSettings = this.tracePlotterSetup;
                // The zoom factor is recomputed because the restored settings replaced the
                // plotter's view.
                updateZoomfactor();
            }
            else
            {
                zoomAutomaticToCableend();
            }

            selectAutomaticStart = true;

            // The snapshot is cleared on every branch, including the ones that zoomed
            // automatically.
            this.tracePlotterSetup = null;

            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region FUNC_MOVETRACE

        /// <summary>
        /// Entering move-trace snapshots the plotter settings, enables OK and both arrows
        /// unconditionally, and requests a full trace.
        /// </summary>
        private Transition.TransitionState enterSetupMoveTraceFunctionState(EnterStateArgs esa)
        {
            CaptionLabel.Text = Screen.getMessage("LocateFunction.MoveTraceY");

            this.tracePlotterSetup = tp.PlotterSettings;

            tp.Visible = true;
            tp.TraceBufferUpdated();
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            // Both arrows are always enabled here, unlike the cursor states, which check the
            // plotter's move-possible flags.
            getNavigationLabel().EnableDownLabel = true;
            getNavigationLabel().EnableUpLabel = true;

            Const.CaptureBoardType captureBoardType =
                 SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            sendCaptureCMD(builder.TDRFullTrace());

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Leaving move-trace persists the zero point and restores the snapshot at the new zero
        /// point when the conditions below hold.
        /// </summary>
        private Transition.TransitionState leaveSetupMoveTraceFunctionState(
            LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";

            // The zero point is written to memory before the restore decision, the same as when
            // leaving the zero-point state.
            getMemory().ZeroPoint = tp.ZeroPointPos;
            // The snapshot is restored when the cable end is disabled or the zero point differs
            // from OldCursorPos; otherwise the plotter keeps its current settings. Neither branch
            // zooms automatically or recomputes the zoom factor.
            if (!tp.CableEndEnabled ||
                ((CursorFunctionState)lsa.LeavingState).OldCursorPos != tp.ZeroPointPos)
            {
                // The snapshot may be null, in which case the plotter's current settings stay in
                // place.
                if (this.tracePlotterSetup != null)
                {
                    this.tracePlotterSetup.ZeroPointPos = tp.ZeroPointPos;
                    this.tracePlotterSetup.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                    tp.PlotterSettings = this.tracePlotterSetup;
                }
            }

            selectAutomaticStart = true;

            // The snapshot is dropped whether or not it was applied.
            this.tracePlotterSetup = null;

            return Transition.TransitionState.NEXT;
        }
        #endregion

        #region FUNC_RESETZEROPOINT
        /// <summary>
        /// called on entering resetzeropoint state
        /// reset ZeroPoint to a default value
        /// </summary>
        private Transition.TransitionState enterResetZeroPointFunctionState(EnterStateArgs esa)
        {
            // The stored zero-point key is removed first, so the ZeroPoint read on the next line
            // is what memory returns without a stored key. That value is then forced into the
            // plotter.
            getMemory().remove(Memory.KEY_ZEROPOINT);
            tp.ZeroPointPosForce = getMemory().ZeroPoint;

            // The caption shows the new zero point formatted by lengthConverter.
            CaptionLabel.Text = String.Format(Screen.getMessage(
                "Locate.Function.ZeroPointReset.Caption"),
                lengthConverter.valueToString(tp.ZeroPointPos));

            // The snapshot is taken after the zero point was forced, and the leave handler applies
            // it unchanged.
            tracePlotterSetup = tp.PlotterSettings;
            // As in the zero-point state, the view shows buffer indexes 0 to 200.
            tp.ViewPos.Start = 0;
            tp.ViewPos.Width = 200;
            tp.Visible = true;
            tp.TraceBufferUpdated();

            Const.CaptureBoardType captureBoardType =
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            // Pending capture jobs are cancelled, and no new trace is requested in this state.
            sendCaptureCMD(builder.CancelJobs());
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            // Only OK is active, because nothing can be moved here.
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().EnableUpLabel = false;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called on leave state
        /// hide left and right arrow
        /// </summary>
        private Transition.TransitionState leaveResetZeropointFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            // The snapshot from entry is applied back to the plotter without a null check, so this
            // relies on the enter handler having run.
            tp.PlotterSettings = tracePlotterSetup;
            // If the restored view does not start at index 0, the view zooms automatically to the
            // cable end; a view starting at 0 is kept.
            if (tp.ViewPos.Start != 0)
            {
                zoomAutomaticToCableend();
            }
            // selectAutomaticStart is set, as in the other leave handlers.
            selectAutomaticStart = true;

            return Transition.TransitionState.NEXT;
        }
        #endregion

        #region FUNC_ZOOM

        /// <summary>
        /// Entering zoom shows the caption and OK description, enables the arrows by zoom
        /// possibility and requests live updates.
        /// </summary>
        private Transition.TransitionState enterSetupZoomFunction(EnterStateArgs esa)
        {
            CaptionLabel.Text = Screen.getMessage("Locate.Function.Zoom.Caption");
            descriptionLabel.Text = getButtonDescription(esa.EnteringState, Button.OK);
            tp.Visible = true;
            tp.TraceBufferUpdated();
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            // Down zooms in and Up zooms out; each is enabled only while the plotter allows it.
            getNavigationLabel().EnableDownLabel = tp.ZoomInPossible;
            getNavigationLabel().EnableUpLabel = tp.ZoomOutPossible;

            Const.CaptureBoardType captureBoardType =
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(
                captureBoardType, unitType);

            // The visible range is handled before live updates are requested, the same order as in
            // the cable-end state.
            tp.HandleVisibleRange();
            sendCaptureCMD(builder.TDRLiveUpdate());

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Leaving zoom only resets the GUI; the zoom level the user chose is kept.
        /// </summary>
        private Transition.TransitionState leaveSetupZoomFunction(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;

            return Transition.TransitionState.NEXT;
        }
        #endregion

        #region State FUNC_HOLDTRACE

        /// <summary>
        /// called on entering state FUNC_HOLDTRACE
        /// </summary>
        private Transition.TransitionState enterHoldTraceFunctionState(EnterStateArgs esa)
        {
            //draw (hold) the actual trace
            Util.TraceData td = traceContainer.PrimaryWellTrace.clone();
            // The clone of the primary well trace is retyped as a comparison trace and appended to
            // the container's trace list, so it is drawn alongside the live trace.
            td.Typ = Util.TraceData.TraceTyp.COMPARISON_TRACE;
            traceContainer.TraceList.Add(td);
            // The container is reassigned to the plotter before the buffer update, so the added
            // trace is included.
            tp.TraceContainer = traceContainer;
            tp.TraceBufferUpdated(true);
            //setup GUI
            CaptionLabel.Text = Screen.getMessage("Locate.Function.HoldTrace.Caption.Successfuly");
            // Only OK is enabled, because this state just confirms the held trace.
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().EnableUpLabel = false;

            tp.Visible = true;
            descriptionLabel.Text = getButtonDescription(esa.EnteringState, Button.OK);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called an leaving state FUNC_HOLDTRACE
        /// </summary>
        private Transition.TransitionState leaveHoldTraceFunctionState(LeaveStateArgs lsa)
        {
            // The appended comparison trace stays in the container after leaving.
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State FUNC_RAWREFLECTION

        /// <summary>
        /// called on entering state FUNC_RAWREFLECTION
        /// </summary>
        private Transition.TransitionState enterRawReflectionFaultTraceFunctionState(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOn();
            // In reopen mode the trace container already on the plotter is used; otherwise the
            // screen's own traceContainer is used.
            TraceContainer tc = reopenMode == true ? tp.TraceContainer : traceContainer;
            //draw the reflect trace for the actual or the opened file trace
            Settings.TDRMode mode = Util.reinterpretTDRMode(
                SettingsSingleton.getInstance().CurrentUnitMode);
            // The iterator args combine the current TDR mode, the chosen container, _range, dual
            // compound trace mode and the reopen flag.
            FaultTraceIteratorStrategyArgs args =
                new FaultTraceIteratorStrategyArgs(
                    mode, tc, _range,
                    FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace,
                    reopenMode);
            // The strategy is kept in a field, so it holds the selection after this handler
            // returns.
            faultTraceIteratorStrategy =
                FaultTraceIteratorStrategyFactory.createMultishotFaultTraceIteratorStrategy(
                    args);
            
            // The selected fault trace is put into the container before the navigation and caption
            // are updated and the fault buffer is redrawn.
            tc.FaultTrace = faultTraceIteratorStrategy.getSelectedFaultTrace();
            updateRawFaultTraceNavAndCaption();
            tp.Visible = true;
            tp.FaultTraceBufferUpdated(true);
            descriptionLabel.Text = getButtonDescription(esa.EnteringState, Button.OK);
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called an leaving state FUNC_RAWREFLECTION
        /// </summary>
        private Transition.TransitionState leaveRawReflectionFaultTraceFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State FUNC_GAIN

        /// <summary>
        /// called when entering state FUNC_GAIN 
        /// adjust GAIN
        /// </summary>
        private Transition.TransitionState enterSetupGainScaleFunctionState(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOn();
            // changeGain is called on entry; the plotter is then shown and redrawn.
            changeGain();

            tp.Visible = true;
            tp.TraceBufferUpdated();
            descriptionLabel.Text = getButtonDescription(esa.EnteringState, Button.OK);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called on leaving state FUNC_GAIN 
        /// </summary>
        private Transition.TransitionState leaveSetupGainScaleFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State FUNC_PULSEWIDTH

        /// <summary>
        /// called on entering state FUNC_PULSEWIDTH
        /// adjust pulse width
        /// </summary>
        private Transition.TransitionState enterSetupPulsewidthFunctionState(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOn();
            // changePulsewidth is called on entry; this handler sets no description text.
            changePulsewidth();

            tp.Visible = true;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called on leaving state FUNC_PULSEWIDTH
        /// </summary>
        private Transition.TransitionState leaveSetupPulsewidthFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State FUNC_DELAYTIME

        /// <summary>
        /// called on entering state FUNC_DELAYTIME
        /// adjust delay time
        /// </summary>
        private Transition.TransitionState enterSetupDelaytimeFunctionState(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOn();
            // changeDelaytime is called on entry; as with pulse width, no description is set here.
            changeDelaytime();

            tp.Visible = true;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called on leaving state FUNC_DELAYTIME
        /// </summary>
        private Transition.TransitionState leaveSetupDelaytimeFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region FUNC_CHANGE_RATE_FACTOR

        /// <summary>
        /// Entering the rate-factor choice builds the option list, wires navigation to it and
        /// selects OK.
        /// </summary>
        private Transition.TransitionState enterSetupChangeRateFactorFunction(
            EnterStateArgs esa)
        {
            // The flag stays set while the option navigation is active and is cleared in the leave
            // handler.
            setupChangeRateFactorNavigation = true;
            ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).initOptionList();
            // The option list must be built by initOptionList before the navigation can be set up
            // from it.
            setupCurrentNavigation(((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList);

            CaptionLabel.Text = txtCaptionChangeRateFactor();

            if (!CaptionLabel.Visible)
            {
                CaptionLabel.Visible = true;
            }

            // A saved selection index beyond the current navigation entries falls back to 0.
            // Example: index 3 with two entries gives 0.
            if (navigation == null ||
                indexSelectOptionPanelSelectedOption > navigation.asList().Count - 1)
            {
                indexSelectOptionPanelSelectedOption = 0;
            }

            // The plotter is refreshed only when it was hidden.
            if (!tp.Visible)
            {
                tp.Visible = true;
                tp.TraceBufferUpdated(true);
            }
            // OK is selected each time the state is entered.
            navigation.Current = Button.OK;

            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState leaveChangeRateFactorFunction(LeaveStateArgs lsa)
        {
            setupChangeRateFactorNavigation = false;
            // The selected index is remembered for the next entry, where it is range-checked.
            indexSelectOptionPanelSelectedOption = navigation.CurrentIndex;
            // All buttons are disabled before the option list is disposed, which removes its icons
            // from the screen.
            setupCurrentNavigation(BUTTON_DISABLE_ALL);
            ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).disposeOptionList();

            return Transition.TransitionState.NEXT;
        }


        /// <summary>
        /// The option list holds two icons, cable velocity by field and by cable list, bound to
        /// BUTTON_VAR_01 and BUTTON_VAR_02.
        /// </summary>
        private void initOptionListChangeRateFactor()
        {
            // Determine which Icons should be shown
            OptionAccessConfig config = this.getOptionConfig();
            config.getAllowedOptions(Const.OptionType.SIMPLE, getLocateContext(Const.OptionType.SIMPLE));

            //Add and Set Position of Icons
            OptionIcon option;
            List<OptionIcon> tempOptionList = new List<OptionIcon>();

            option = new OptionIcon();
            option.Icon = SelectImageLabelFactory.createImageLabel(
                SelectImageLabelFactory.Key.SMALL_CABLE_SPEED);
            option.Description = Screen.getMessage(
                "CableVelocity.ByField.Description");
            option.Button = Button.BUTTON_VAR_01;
            tempOptionList.Add(option);

            option = new OptionIcon();
            option.Icon = SelectImageLabelFactory.createImageLabel(
                SelectImageLabelFactory.Key.SMALL_CABLE_LIST);
            option.Description = Screen.getMessage(
                "CableVelocity.ByCableList.Description");
            option.Button = Button.BUTTON_VAR_02;
            tempOptionList.Add(option);

            // Layout: when the icons exceed the slots on both sides of OK, they start at slot 0;
            // otherwise they are centred around OK. Example with two icons and
            // NUM_ICONS_LEFT_OF_OK = 3: firstUsedPosition is 3 - 1 = 2 and okPosition is 3 - 2 - 1
            // = 0.
            this.firstLeftIcon = 0;
            if (tempOptionList.Count > NUM_ICONS_LEFT_OF_OK + NUM_ICONS_RIGHT_OF_OK)
            {
                this.firstUsedPosition = 0;
                this.okPosition = (this.firstLeftIcon + NUM_ICONS_LEFT_OF_OK) - 1;
            }
            else
            {
                this.firstUsedPosition = NUM_ICONS_LEFT_OF_OK - (tempOptionList.Count / 2);
                this.okPosition = NUM_ICONS_LEFT_OF_OK - this.firstUsedPosition - 1;
            }


            // The icons are added as controls of the screen; disposeOptionListChangeRateFactor
            // removes the same ones.
            foreach (OptionIcon icon in tempOptionList)
            {
                etrayScreen.Controls.Add(icon.Icon);
            }
            ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList = tempOptionList;
        }

        /// <summary>
        /// Each icon is removed from the screen's controls before the list is cleared, so none
        /// stays on screen.
        /// </summary>
        private void disposeOptionListChangeRateFactor()
        {
            foreach (OptionIcon option in ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList)
            {
                etrayScreen.Controls.Remove(option.Icon);
            }
            ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList.Clear();
        }

        /// <summary>
        /// A show-list state is inserted whose next state forwards back to FUNC_CHANGE_RATE_FACTOR,
        /// and the engine moves there by an empty transition.
        /// </summary>
        private Transition.TransitionState runEnteringShowListChangeRateFactorFunction(InStateArgs isa)
        {
            ShowListState newState = initShowListState();
            newState.addNextState(new ForwardState(ForwardState.NEXT, FUNC_CHANGE_RATE_FACTOR));
            isa.StateEngine.performToByEmptyTransition(newState);
            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State FUNC_CHANGERATEIC7001

        /// <summary>
        /// called when Screen enter state FUNC_CHANGERATEIC7001
        /// </summary>
        private Transition.TransitionState enterSetupChangeRateIC7001FunctionState(
            EnterStateArgs esa)
        {
            // Live capture stays off while the rate factor is edited; the leave handler turns it
            // back on.
            liveCaptureEnabled = false;
            
            tp.ChangeRateFactor = true;
            etrayScreen.turnNavigationLabelOn();
            // changeRateFactorValue is called with 0 on entry, before the plotter is shown.
            changeRateFactorValue(0);

            tp.Visible = true;

            descriptionLabel.Text = getButtonDescription(esa.EnteringState, Button.OK);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// called when Screen leaves state FUNC_CHANGERATEIC7001
        /// </summary>
        private Transition.TransitionState leaveSetupChangeRateIC7001FunctionState(LeaveStateArgs lsa)
        {
            // Live capture and the plotter's rate-factor mode are reset together.
            liveCaptureEnabled = true;
            tp.ChangeRateFactor = false;
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;

            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region FUNC_LIVECAPTERING_DISABLED

        private Transition.TransitionState enterLivecapteringDisabledFunctionState(
            EnterStateArgs esa)
        {
            // liveCaptureEnabled is set false here and only set true again by the enabled state;
            // this handler still sends a live-update command below.
            liveCaptureEnabled = false;
            CaptionLabel.Text = Screen.getMessage(
                "Locate.Function.LivecapteringDisabled.Caption");
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().EnableUpLabel = false;

            tp.Visible = true;

            Const.CaptureBoardType captureBoardType =
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = 
                CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            // The command is the same live-update one the enabled state sends.
            sendCaptureCMD(builder.TDRLiveUpdate());

            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState leaveLivecapteringDisabledFunctionState(
            LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;

            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region FUNC_LIVECAPTERING_ENABLED

        private Transition.TransitionState enterLivecapteringEnabledFunctionState(
            EnterStateArgs esa)
        {
            // This state turns liveCaptureEnabled back on and requests live updates.
            liveCaptureEnabled = true;
            CaptionLabel.Text = Screen.getMessage(
                "Locate.Function.LivecapteringEnabled.Caption");
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().EnableUpLabel = false;

            tp.Visible = true;

            Const.CaptureBoardType captureBoardType =
                SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder =
                CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            sendCaptureCMD(builder.TDRLiveUpdate());

            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState leaveLivecapteringEnabledFunctionState(LeaveStateArgs lsa)
        {
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;

            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State FUNC_STORINGTRACE

        /// <summary>
        /// called when Screen enter state FUNC_STORINGTRACE
        /// this is a submethod of Levelscreen and changes to a saving screen
        /// 1st run ->  initialize screen and start display animation
        /// 2nd run ->  store trace
        /// 3rd run - ? ->  wait for result
        /// </summary>
        private Transition.TransitionState enterStoringTraceFunctionState(EnterStateArgs esa)
        {
            // Run 1 hides the GUI and starts the animated progress bar, then returns AGAIN so the
            // engine calls this handler again.
            if (esa.Run == 1)
            {
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                tp.Visible = false;
                CaptionLabel.Text = "";
                if (InformationLabel.Visible)
                {
                    InformationLabel.Visible = false;
                }
                if (InformationSecondLabel.Visible)
                {
                    InformationSecondLabel.Visible = false;
                }
                apb.Text = Screen.getMessage("LocateFunction.StoreTrace.Process");
                apb.Visible = true;
                apb.EnableTimer = true;
                return Transition.TransitionState.AGAIN;
            }

            // Run 2 creates the writer from the container, gain index, memory delay time, pulse
            // width index and zero point, plus the plotter settings. It is stored on the state so
            // later runs and the leave handler can reach it.
            if (esa.Run == 2)
            {
                ((WorkerFunctionState)esa.EnteringState).TraceContainerWriter =
                    new Util.TraceContainerWriter(
                        traceContainer, _gain.Index,
                        getMemory().DelayTime, getMemory().PulseWidth.Index,
                        getMemory().ZeroPoint, false, tp.PlotterSettings);
                // save runs on a background thread, so the UI keeps animating and the thread does
                // not keep the process alive.
                Thread worker = new Thread(((WorkerFunctionState)esa.EnteringState).
                    TraceContainerWriter.save)
                {
                    IsBackground = true
                };
                worker.Start();

                return Transition.TransitionState.AGAIN;
            }

            // The writer is checked only from run 6 on and once more than 3000 ms have passed
            // since esa.Since; every other run falls through to AGAIN, so the progress bar shows
            // for at least that long.
            if (esa.Run > 5 && Util.lastEventOlderThan(esa.Since, 3000))
            {

                // While the writer is still running, the handler returns AGAIN to poll on the next
                // run.
                if (((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.
                    CurrentState == Util.TraceContainerWriter.State.RUNNING)
                {
                    return Transition.TransitionState.AGAIN;
                }

                // The writer has finished, so the progress bar is stopped and the result is shown.
                CaptionLabel.Text = getCaptionLabelMessage();
                apb.EnableTimer = false;
                apb.Visible = false;
                // An error result shows red error text; any other end state shows the success
                // message with the file name.
                if (((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.
                    CurrentState == Util.TraceContainerWriter.State.FINISH_WITH_ERROR)
                {
                    InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationLabel.Text = Screen.getMessage("ErrorMSG.Error");
                    InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationSecondLabel.Text = Screen.getMessage(
                        "Locate.Function.StoreTrace.Faild");
                }
                else
                {
                    InformationLabel.Text = Screen.getMessage(
                        "Locate.Function.StoreTrace.First");
                    InformationSecondLabel.Text = String.Format(
                        Screen.getMessage(
                        "Locate.Function.StoreTrace.Second"),
                        ((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.getTraceInfo().FileName);
                }

                etrayScreen.turnNavigationLabelOn();
                getNavigationLabel().EnableDownLabel = false;
                getNavigationLabel().EnableUpLabel = false;

                // Navigation is turned on with only OK, so the user confirms the result.
                return Transition.TransitionState.NEXT;
            }

            return Transition.TransitionState.AGAIN;
        }

        /// <summary>
        /// Nothing happens while in this state; all the work is done by the repeated enter runs.
        /// </summary>
        private static Transition.TransitionState inStoringTraceFunctionState(InStateArgs isa)
        {
            //nothing to do here
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// The writer reference is dropped and a garbage collection is forced on leaving.
        /// </summary>
        private Transition.TransitionState leaveStoringTraceFunctionState(LeaveStateArgs lsa)
        {
            ((WorkerFunctionState)lsa.LeavingState).TraceContainerWriter = null;
            GC.Collect();

            InformationLabel.Visible = false;
            InformationSecondLabel.Visible = false;
            etrayScreen.turnNavigationLabelOff();
            descriptionLabel.Text = "";
            selectAutomaticStart = true;
            // The plotter hidden in run 1 is shown and redrawn again.
            tp.Visible = true;
            tp.TraceBufferUpdated();

            return Transition.TransitionState.NEXT;
        }

        #endregion

        #region State enterSearchTransformer

        /// <summary>
        /// aktivate the transformer search
        /// </summary>
        private Transition.TransitionState enterSearchTransformerFunctionState(EnterStateArgs esa)
        {
            //turn down GUI
            etrayScreen.turnNavigationLabelOff();
            // The plotter and information label are hidden while the search runs.
            tp.Visible = false;
            InformationLabel.Visible = false;
            CaptionLabel.Text = getCaptionLabelMessage();

            //start run bar
            apb.Text = Screen.getMessage("Locate.Message.SearchTransformers");
            apb.Visible = true;
            apb.EnableTimer = true;

            //create callbackhandler for the calibration thread
            Calibration.getInstance().MessageCallback =
                (String text) =>
                {
                    // The calibration thread reports progress through this callback; Invoke runs
                    // setText on the progress bar's UI thread.
                    apb.Invoke((Screen.UpdateTextCallback)
                    apb.setText, new object[] { text });
                };

            //transfer the setup to the transformer thread
            TransformerSearchArgs tsArgs = new TransformerSearchArgs();
            tsArgs.SearchSensibility = transformerSensibility;
            // The cable end and zero point are converted from time to buffer indexes and truncated
            // to int.
            tsArgs.CableEnd = (int)tp.ConvertTimeInBufIdx(tp.CableEndPos);
            tsArgs.ZeroPoint = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            
            // In manual TDR mode on a MULTISHOT board, the range ends 100 indexes past the cable
            // end and the start impulse ends at the zero point. Otherwise both come from the
            // calibration result.
            if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                && Const.CaptureBoardType.MULTISHOT == SettingsSingleton.
                getInstance().UnitSettings.CaptureBoardType)
            {
                tsArgs.Range = tsArgs.CableEnd + 100;
                tsArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            }
            else
            {
                tsArgs.Range = Calibration.getInstance().CalResult.Range;
                tsArgs.EndStartImpulse = Calibration.getInstance().CalResult.EndStartImpulse;
            }
            // The start-impulse end is never earlier than the zero point's buffer index.
            if (tsArgs.EndStartImpulse < (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos))
            {
                tsArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            }
            Calibration.getInstance().TfsArgs = tsArgs;

            //run thread
            Calibration.getInstance().tfsReset();
            // The search is reset before it starts, so results from an earlier run are not reused.
            Calibration.getInstance().tfsStart();
            

            //avoid performing this method more than once
            transformerSearchRealized = true;

            // The search keeps running on its own thread while the engine moves to the in-state
            // handler, which polls it.
            return Transition.TransitionState.NEXT;
        }


        /// <summary>
        /// wait for finishing the transformer search thread
        /// </summary>
        private Transition.TransitionState inSearchTransformerFunctionState(InStateArgs isa)
        {
            //wait until work is done
            if (Calibration.getInstance().tfsFinished())
            { 
                //start next state
                stateEngine.performNext();
            }
            // Once the search reports finished, performNext advances the engine, which runs the
            // leaving handler below to collect the results.
            return Transition.TransitionState.NEXT;
        }


        /// <summary>
        /// collect results and cleanup GUI
        /// </summary>
        private Transition.TransitionState leavingSearchTransformerFunctionState(LeaveStateArgs lsa)
        {
            //cleanup
            Calibration.getInstance().MessageCallback = null;
            apb.EnableTimer = false;
            apb.Visible = false;
            descriptionLabel.Text = "";

            //pass the results to the traceContainer
            traceContainer.TransformerList.Clear();
            // The transformer list is cleared before the results are read, so a null result leaves
            // it empty.
            TransformerSearchResult tsr = Calibration.getInstance().TfsResult;
            if(tsr != null)
                {
                // Each position is converted from a buffer index back to time and stored with its
                // likelihood.
                if (tsr.Transformers != null)
                {
                    foreach (Transformer trafo in tsr.Transformers)
                    {
                        traceContainer.TransformerList.Add(
                            new Util.TransformerData(
                            tp.ConvertBufIdxInTime(trafo.position),
                            trafo.likelyhood));
                    }
                    // transformerSensibility becomes the number of transformers found and feeds
                    // the next search's SearchSensibility; a null list sets it to 0, and a null
                    // result leaves it unchanged.
                    transformerSensibility = tsr.Transformers.Length;
                }else
                        {
                    transformerSensibility = 0;
                }
            }

            return Transition.TransitionState.NEXT;
        }
        #endregion

    }
}
