/*
 * Handles the jog-dial up and down presses of the measuring-method screen and the state-engine
 * handlers it registers. downPressEvent and upPressEvent branch on stateEngine.CurrentState.
 * Cursor and marker states move through posCursor. Setting states (gain, pulse width, delay time,
 * rate factor, transformer sensitivity) step a value within its bounds. A matching change method
 * then rewrites the caption, enables or disables the navigation labels and, for gain, pulse width
 * and (when canRemeasure) zoom, sends a live-update capture command. Menu states forward to
 * navigation.prev/next, and any other state goes to the base class. The remaining handlers return
 * Transition.TransitionState values; many first advance the engine themselves with performNext or
 * performTo, while the wait transitions return AGAIN until the hardware reports the expected
 * action or flag.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using etray_core.Capture;
using etray_analyze;
namespace etray_core.MeasuringMethods
{
    // Base Class
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        /// <summary>
        /// Builds the caption for the first cursor, measuring its position relative to the zero
        /// point rather than as an absolute buffer position.
        /// </summary>
        protected virtual string txtCaptionCursorOne(
            CursorFunctionState.Resolution rs)
        {
            // With the second cursor enabled, the caption carries two values: the distance from
            // the zero point and the offset to cursor two. For example, CursorOnePos 120,
            // ZeroPointPos 20 and CursorTwoPos 70 give 100 and 50.
            if (tp.CursorTwoEnabled==true)
                switch (rs) {
                    case CursorFunctionState.Resolution.Large:
                        return string
                               .Format(Screen
                                .getMessage("Locate.Function.Cursor.Caption.WithMarker.Large"),
                                       lengthConverter
                                .valueToString(tp.CursorOnePos - tp.ZeroPointPos),
                                       lengthConverter
                                .valueToString(tp.CursorOnePos - tp.CursorTwoPos));
                    case CursorFunctionState.Resolution.Fine:
                        return string
                               .Format(Screen
                                .getMessage("Locate.Function.Cursor.Caption.WithMarker.Fine"),
                                       lengthConverter
                                .valueToString(tp.CursorOnePos - tp.ZeroPointPos),
                                       lengthConverter.valueToString(tp.CursorOnePos - tp.CursorTwoPos));
                }
            else
                switch (rs) {
                    case CursorFunctionState.Resolution.Large:
                        return string
                               .Format(Screen.getMessage("Locate.Function.Cursor.Caption.Single.Large"),
                                       lengthConverter.valueToString(tp.CursorOnePos - tp.ZeroPointPos));
                    case CursorFunctionState.Resolution.Fine:
                        return string
                               .Format(Screen.getMessage("Locate.Function.Cursor.Caption.Single.Fine"),
                                       lengthConverter.valueToString(tp.CursorOnePos - tp.ZeroPointPos));
                }
            // Reached only for a Resolution value other than Large or Fine, which yields an empty
            // caption.
            return "";
        }

        /// <summary>
        /// Same pattern as the cursor caption: the cable end is shown as its distance from the zero
        /// point, with the message key chosen by resolution.
        /// </summary>
        protected virtual string txtCaptionCableEnd(CursorFunctionState.Resolution rs)
        {
            switch (rs) {
                case CursorFunctionState.Resolution.Large :
                    return string
                           .Format(Screen.getMessage("Locate.Function.EndMarker.Caption.Coarse"),
                                   lengthConverter.valueToString(tp.CableEndPos - tp.ZeroPointPos));
                case CursorFunctionState.Resolution.Fine :
                    return string
                           .Format(Screen.getMessage("Locate.Function.EndMarker.Caption.Fine"),
                                   lengthConverter.valueToString(tp.CableEndPos - tp.ZeroPointPos));
                default:
                    return "";
            }
        }
        /// <summary>
        /// Unlike the other markers, the zero point is formatted as its raw position, because it is
        /// the reference the other distances subtract.
        /// </summary>
        protected virtual string txtCaptionZeroPoint(CursorFunctionState.Resolution rs)
        {
            switch (rs) {
                case CursorFunctionState.Resolution.Large :
                    return string
                           .Format(Screen.getMessage("Locate.Function.Startmarker.Caption.Coarse"),
                                   lengthConverter.valueToString(tp.ZeroPointPos));
                case CursorFunctionState.Resolution.Fine :
                    return string
                           .Format(Screen.getMessage("Locate.Function.Startmarker.Caption.Fine"),
                                   lengthConverter.valueToString(tp.ZeroPointPos));
                default:
                    return "";
            }
        }

        /// <summary>
        /// The unit setting picks between the NVP format and the length-per-microsecond format for
        /// the same lengthConverter.RateFactorValue.
        /// </summary>
        protected virtual string txtCaptionChangeRateFactor()
        {
            string cableVelocity = string.Empty;
            if (Screen.getSettings().RateUnit == Settings.RateUnits.NVP) {
                cableVelocity = Util.Format.formatCableVelocityInNVP(lengthConverter.RateFactorValue, Screen.getSettings().MeasuringUnitLength);
            } else {
                cableVelocity = Util.Format.formatCableVelocityInLengthPerMicroSeconds(lengthConverter.RateFactorValue, Screen.getSettings().MeasuringUnitLength);
            }
            return string.Format(Screen.getMessage("Locate.Function.RateFactor.Caption"),
                                 cableVelocity);
        }

        /// <summary>
        /// Dispatches a down press by current state; each branch either steps a value downward or
        /// moves navigation back, and unmatched states fall through to the base handler.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == FUNC_CURSOR_ONE) {
                // The cast assumes FUNC_CURSOR_ONE is a CursorFunctionState; CurRes selects the
                // coarse or fine step.
                CursorFunctionState.Resolution rs =
                    ((CursorFunctionState)
                     stateEngine
                    .CurrentState)
                    .CurRes;
                switch (rs) {
                    case CursorFunctionState.Resolution.Large :
                        // Down moves the cursor by the negated granularity, so the same posCursor
                        // serves both directions.
                        posCursor(-1 * Const.CURSOR_COARSE_GRANULARITY);
                        break;
                    case CursorFunctionState.Resolution.Fine :
                        posCursor(-1 * Const.CURSOR_FINE_GRANULARITY);
                        break;
                    default : return;
                }
            } else if (stateEngine.CurrentState == FUNC_MOVE_CABLE_END) {
                CursorFunctionState.Resolution rs =
                    ((CursorFunctionState)
                     stateEngine
                    .CurrentState)
                    .CurRes;
                switch (rs) {
                    case CursorFunctionState.Resolution.Large :
                        posCursor(-1 * Const.CURSOR_COARSE_GRANULARITY);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(-1 * Const.CURSOR_FINE_GRANULARITY);
                        break;
                    default:
                        return;
                }

            } else if (stateEngine.CurrentState == FUNC_MOVE_ZERO_POINT) {
                CursorFunctionState.Resolution rs =
                    ((CursorFunctionState)
                     stateEngine
                    .CurrentState)
                    .CurRes;

                switch (rs) {
                    case CursorFunctionState.Resolution.Large:
                        // The zero point uses fixed literal steps of 3 and 0.25 instead of the
                        // cursor granularity constants.
                        posCursor(-3d);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(-0.25);
                        break;
                    default: return;
                }

            } else if (stateEngine.CurrentState == FUNC_MOVE_TRACE_Y) {
                // After moving the trace, its resulting vertical offset is copied into Memory so
                // the live trace keeps it.
                tp.moveTraceY(Const.MOVE_TRACE_Y_COUNTS_TO_MOVE_DOWN);
                Memory.getInstance().LiveTraceOffset = tp.TraceContainer.PrimaryWellTrace.VerticalOffset;
                return;
            } else if (stateEngine.CurrentState == FUNC_ZOOM_IN_OUT) {
                // Zooming steps to the previous zoom value only when zoom-out is possible;
                // changeZoom is then called to redraw and refresh the labels.
                if (tp.ZoomOutPossible) {
                    tp.setZoomFactorWithoutChangeEvent(Util.getPrevZoomValue(tp.ZoomFactor));
                    changeZoom();
                }
                // In normal TDR mode on a multishot capture board, the pulse width is re-derived
                // from the newly visible width.
                if (Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Const.TDRMode.NORMAL
                        && Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT) {
                    updateMemoryPulsewidthFromRange();
                }
            } else if (stateEngine.CurrentState == FUNC_FAULT_TRACE_SELECTION) {
                faultTraceIteratorStrategy.prevFaultTrace();
                updateRawFaultTraceNavAndCaption();
                // The fault trace selection is changed in the iterator first, so
                // updateRawFaultTraceNavAndCaption reads the new selection.
                tp.FaultTraceBufferUpdated(false);
            } else if (stateEngine.CurrentState == FUNC_GAIN) {
                // Down raises the gain index here (upPressEvent lowers it). changeGain runs even
                // at the limit, so labels and the capture command are refreshed either way.
                if (_gain.hasNext())
                    _gain.increment();

                changeGain();
            } else if (stateEngine.CurrentState == FUNC_PULSEWIDTH) {
                if (getMemory().PulseWidth.hasPrev())
                    getMemory().PulseWidth.decrement();

                changePulsewidth();
            } else if (stateEngine.CurrentState == FUNC_DELAYTIME) {
                // Delay time steps by 1 and never drops below Const.Delaytime_Min. Example: at the
                // minimum, the value stays, and changeDelaytime only refreshes the caption and
                // labels.
                if (Memory.getInstance().DelayTime > Const.Delaytime_Min)
                    Memory.getInstance().DelayTime -= 1;

                changeDelaytime();
            } else if (stateEngine.CurrentState == FUNC_CHANGE_RATE_FACTOR) {
                navigation.prev();
            } else if (stateEngine.CurrentState == FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN) {
                this.changeRateFactorValue(-1);
            } else if (stateEngine.CurrentState == FUNC_CHANGE_TRANSFORMER_SENSITIVITY) {
                // Sensitivity stays at zero or above. performTo on the current state is issued
                // only when the value actually changed.
                if (transformerSensibility > 0) {
                    transformerSensibility--;
                    stateEngine.performTo(FUNC_CHANGE_TRANSFORMER_SENSITIVITY);
                }
            } else if (stateEngine.CurrentState == TDR_TRACE_CALIBRATION_RESULT) {
                navigation.prev();
            } else if (stateEngine.CurrentState == TDR_TRACE) {
                // Moving through the menu clears selectAutomaticStart before navigating.
                selectAutomaticStart = false;
                navigation.prev();
            } else if (stateEngine.CurrentState == SELECT_OPTION_PANEL) {
                navigation.prev();
            } else if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASE_BY_USER) {
                selectAutomaticStart = false;
                navigation.prev();
            } else {
                base.downPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Mirror of downPressEvent: each state steps its value upward or moves navigation forward,
        /// with the same bounds checks in the opposite direction.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == FUNC_CURSOR_ONE) {
                CursorFunctionState.Resolution rs =
                    ((CursorFunctionState)
                     stateEngine
                    .CurrentState)
                    .CurRes;
                switch (rs) {
                    case CursorFunctionState.Resolution.Large :
                        posCursor(1*  Const.CURSOR_COARSE_GRANULARITY);
                        break;
                    case CursorFunctionState.Resolution.Fine :
                        posCursor(1 * Const.CURSOR_FINE_GRANULARITY);
                        break;
                    default : return;
                }
            } else if (stateEngine.CurrentState == FUNC_MOVE_CABLE_END) {
                CursorFunctionState.Resolution rs =
                    ((CursorFunctionState)
                     stateEngine
                    .CurrentState)
                    .CurRes;
                switch (rs) {
                    case CursorFunctionState.Resolution.Large :
                        posCursor(1 * Const.CURSOR_COARSE_GRANULARITY);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(1 * Const.CURSOR_FINE_GRANULARITY);
                        break;
                    default:
                        return;
                }
            } else if (stateEngine.CurrentState == FUNC_MOVE_ZERO_POINT) {
                CursorFunctionState.Resolution rs =
                    ((CursorFunctionState)
                     stateEngine
                    .CurrentState)
                    .CurRes;

                switch (rs) {
                    case CursorFunctionState.Resolution.Large:
                        posCursor(3d);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(0.25);
                        break;
                    default: return;
                }

            } else if (stateEngine.CurrentState == FUNC_MOVE_TRACE_Y) {
                tp.moveTraceY(Const.MOVE_TRACE_Y_COUNTS_TO_MOVE_UP);
                Memory.getInstance().LiveTraceOffset = tp.TraceContainer.PrimaryWellTrace.VerticalOffset;
                return;
            } else if (stateEngine.CurrentState == FUNC_ZOOM_IN_OUT) {
                // Unlike the down press, changeZoom runs even when no further zoom-in is possible.
                if (tp.ZoomInPossible) {
                    tp.setZoomFactorWithoutChangeEvent(Util.getNextZoomValue(tp.ZoomFactor));
                }
                changeZoom();
                if (Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Const.TDRMode.NORMAL
                        && Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT) {
                    updateMemoryPulsewidthFromRange();
                }
            } else if (stateEngine.CurrentState == FUNC_FAULT_TRACE_SELECTION) {
                faultTraceIteratorStrategy.nextFaultTrace();
                updateRawFaultTraceNavAndCaption();
                tp.FaultTraceBufferUpdated(false);
            } else if (stateEngine.CurrentState == FUNC_GAIN) {
                if (_gain.hasPrev())
                    _gain.decrement();

                changeGain();
            } else if (stateEngine.CurrentState == FUNC_PULSEWIDTH) {
                if (getMemory().PulseWidth.hasNext())
                    getMemory().PulseWidth.increment();

                changePulsewidth();
            } else if (stateEngine.CurrentState == FUNC_DELAYTIME) {
                if (Memory.getInstance().DelayTime < Const.Delaytime_Max)
                    Memory.getInstance().DelayTime += 1;

                changeDelaytime();
            } else if (stateEngine.CurrentState == FUNC_CHANGE_RATE_FACTOR) {
                navigation.next();
            } else if (stateEngine.CurrentState == FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN) {
                this.changeRateFactorValue(1);
            } else if (stateEngine.CurrentState == FUNC_CHANGE_TRANSFORMER_SENSITIVITY) {
                // The upper bound is the count of identified transformers, so the value ranges
                // from 0 through that count inclusive.
                if (transformerSensibility < countIdentifiedTransformers()) {
                    transformerSensibility++;
                    stateEngine.performTo(FUNC_CHANGE_TRANSFORMER_SENSITIVITY);
                }
            } else if (stateEngine.CurrentState == TDR_TRACE_CALIBRATION_RESULT) {
                selectAutomaticStart = false;
                navigation.next();
            } else if (stateEngine.CurrentState == TDR_TRACE) {
                selectAutomaticStart = false;
                navigation.next();
            } else if (stateEngine.CurrentState == SELECT_OPTION_PANEL) {
                navigation.next();
            } else if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASE_BY_USER) {
                selectAutomaticStart = false;
                navigation.next();
            } else {
                base.upPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Drops the secondary trace, the fault trace and the trace list while keeping the primary
        /// trace. Nothing happens when tp has no TraceContainer.
        /// </summary>
        protected void removeInvalidTraces()
        {
            if (tp.TraceContainer != null) {
                tp.TraceContainer.SecondaryWellTrace = null;
                tp.TraceContainer.FaultTrace = null;
                // Clear is called only on a non-null, non-empty list.
                if (tp.TraceContainer.TraceList != null
                        && tp.TraceContainer.TraceList.Count > 0) {
                    tp.TraceContainer.TraceList.Clear();
                }
            }
        }

        /// <summary>
        /// Recomputes the recommended pulse width for the currently visible width, using a range
        /// object built for the capture board, extended-range setting and ice mode.
        /// </summary>
        protected void updateMemoryPulsewidthFromRange()
        {
            // The view width is truncated to an int and treated as a count that is scaled by the
            // range's minimum sample period.
            var requestedTimeUSec = (int) tp.ViewPos.Width;
            Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            var extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
            var iceMode = Memory.getInstance().IsIceMode;

            AbstractRange range = RangeFactory.createRange(cbType, extendedRange, iceMode);
            // This first request happens before SamplesPerTrace is read, so the rounding strategy
            // works from the range as requested for the unrounded width.
            range.requestTraceTimeUSec(requestedTimeUSec * range.MIN_SAMPLE_PERIOD_USEC);

            IRangeRoundingStrategy cbRoundingStrategy = RangeRoundingFactory.createRangeRoundingStrategy(cbType);
            var roundingFactor = cbRoundingStrategy.calculateRangeRoundingFactor(requestedTimeUSec, range.SamplesPerTrace);

            // The range is requested again with the width multiplied by the board-specific
            // rounding factor. The mediator then picks the pulse width from this final range.
            range.requestTraceTimeUSec(roundingFactor * requestedTimeUSec * range.MIN_SAMPLE_PERIOD_USEC);

            var pulsewidthRangeMediator = new PulsewidthRangeMediator(Memory.getInstance().PulseWidth, range, cbType);
            pulsewidthRangeMediator.setRecommendedPulsewidthForRange();
        }

        /// <summary>
        /// Both navigation arrows are enabled unconditionally for fault-trace selection. The
        /// selected trace is pushed to the display before the caption is rewritten.
        /// </summary>
        protected void updateRawFaultTraceNavAndCaption()
        {
            getNavigationLabel().EnableDownLabel = getNavigationLabel().EnableUpLabel = true;
            updateRawFaultTraceSource(faultTraceIteratorStrategy.getSelectedFaultTrace());
            CaptionLabel.Text = faultTraceIteratorStrategy.getCaptionText();
            // Update forces the label to repaint immediately instead of waiting for the next paint
            // cycle.
            CaptionLabel.Update();
        }

        /// <summary>
        /// In reopen mode the fault trace goes into the plot's own container; otherwise it goes
        /// into the screen's traceContainer field.
        /// </summary>
        protected void updateRawFaultTraceSource(Util.TraceData selectedFaultTrace)
        {
            if (reopenMode) {
                tp.TraceContainer.FaultTrace = selectedFaultTrace;
            } else {
                this.traceContainer.FaultTrace = selectedFaultTrace;
            }
        }

        /// <summary>
        /// Stale overlay traces are removed before the new gain is applied. The caption is rebuilt,
        /// then the plot's visible range is handled before a live-update capture command is sent.
        /// </summary>
        protected virtual void changeGain()
        {
            removeInvalidTraces();
            // Users whose role compares at or above Settings.UserRole.TUV also see the raw gain
            // index appended after a space.
            CaptionLabel.Text = string.Format(Screen.getMessage("Locate.Function.Gain.Caption"),
                                              _gain.ToString()) + ((Screen.getSettings().LoggedInUser) >= Settings.UserRole.TUV ? " " + _gain.Index : "");
            getNavigationLabel().EnableDownLabel = _gain.hasPrev();
            getNavigationLabel().EnableUpLabel = _gain.hasNext();
            Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType; ;
            Const.UnitType type = SettingsSingleton.getInstance().UnitSettings.UnitType;
            var ic = CaptureConfigBuilderFactory.createCaptureConfigBuilder(cbType, type);
            tp.HandleVisibleRange();
            sendCaptureCMD((ic.TDRLiveUpdate()));
        }

        /// <summary>
        /// Only redraws and updates the labels, and sends a live-update capture command only when
        /// canRemeasure is set. The down label follows ZoomInPossible and the up label follows
        /// ZoomOutPossible.
        /// </summary>
        protected virtual void changeZoom()
        {
            tp.TraceBufferUpdated();
            getNavigationLabel().EnableDownLabel = tp.ZoomInPossible;
            getNavigationLabel().EnableUpLabel = tp.ZoomOutPossible;
            if (canRemeasure) {
                Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType type = SettingsSingleton.getInstance().UnitSettings.UnitType;
                var ic = CaptureConfigBuilderFactory.createCaptureConfigBuilder(cbType, type);
                sendCaptureCMD((ic.TDRLiveUpdate()));
            }
        }

        /// <summary>
        /// Clears the same traces as removeInvalidTraces, then shows the new pulse width and sends
        /// a live-update capture command built for the current board and unit type.
        /// </summary>
        private void changePulsewidth()
        {
            if (tp.TraceContainer != null) {
                tp.TraceContainer.SecondaryWellTrace = null;
                tp.TraceContainer.FaultTrace = null;
                if (tp.TraceContainer.TraceList != null
                        && tp.TraceContainer.TraceList.Count > 0) {
                    tp.TraceContainer.TraceList.Clear();
                }
            }
            CaptionLabel.Text = string.Format(Screen.getMessage("Locate.Function.Pulsewidth.Caption"), getMemory().PulseWidth.ToString());
            getNavigationLabel().EnableDownLabel = getMemory().PulseWidth.hasPrev();
            getNavigationLabel().EnableUpLabel = getMemory().PulseWidth.hasNext();
            Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType; ;
            Const.UnitType type = SettingsSingleton.getInstance().UnitSettings.UnitType;
            var ic = CaptureConfigBuilderFactory.createCaptureConfigBuilder(cbType, type);
            sendCaptureCMD((ic.TDRLiveUpdate()));
        }

        /// <summary>
        /// Steps the cable velocity by lengthConverter.StepRateFactorValue in the sign of direction
        /// and clamps it to the converter's min/max. A direction of 0 changes nothing but still
        /// rounds, re-captions and redraws.
        /// </summary>
        protected void changeRateFactorValue(int direction)
        {
            double step = lengthConverter.StepRateFactorValue;
            // A NaN step leaves everything unchanged, including the caption and labels.
            if (double.IsNaN(step))
                return;

            double val = Memory.getInstance().CableVelocityValue;

            // decrement
            if (direction < 0) {
                // Stepping happens only while above the minimum, and the clamp catches overshoot.
                // Example: min 40, value 40.5, step 1 gives 39.5, which is clamped to 40.
                if (val > lengthConverter.MinRateFactorValue) {
                    val -= step;
                }

                if (val < lengthConverter.MinRateFactorValue)
                    val = lengthConverter.MinRateFactorValue;
            } else if (direction > 0) {
                if (val < lengthConverter.MaxRateFactorValue) {
                    val += step;
                }

                if (val > lengthConverter.MaxRateFactorValue)
                    val = lengthConverter.MaxRateFactorValue;
            }

            Memory.getInstance().CableVelocityValue = val;

            // In meters, the displayed rate factor is snapped down to a multiple of 0.5 when it is
            // not one already. Example: 66.7 gives 667 % 5 = 2, so (667 − 2) / 10 = 66.5; 66.3
            // gives 663 − 3, which becomes 66.0.
            if (SettingsSingleton.getInstance().MeasuringUnitLength == Settings.MeasuringUnit.Meter
                    && (((lengthConverter.RateFactorValue * 10) % 5) != 0)) {
                lengthConverter.RateFactorValue = ((lengthConverter.RateFactorValue * 10) -
                                                   (Math.Round(lengthConverter.RateFactorValue * 10, 0) % 5))
                                                  / 10;
            }

            CaptionLabel.Text = txtCaptionChangeRateFactor();
            // The arrows are enabled from lengthConverter.RateFactorValue after snapping, so each
            // arrow turns off exactly at its bound.
            getNavigationLabel().EnableDownLabel = (lengthConverter.RateFactorValue > lengthConverter.MinRateFactorValue);
            getNavigationLabel().EnableUpLabel = (lengthConverter.RateFactorValue < lengthConverter.MaxRateFactorValue);

            // On a WinCE device the plot is only invalidated; elsewhere its trace buffer update is
            // triggered.
            if (Util.isWinCEDevice())
                tp.Invalidate();
            else
                tp.TraceBufferUpdated();
        }

        /// <summary>
        /// Only refreshes the caption and the arrow states from the stored delay time; no capture
        /// command is sent here.
        /// </summary>
        private void changeDelaytime()
        {
            CaptionLabel.Text = string.Format(Screen.getMessage(
                    "Locate.Function.Delaytime.Caption"), Util.Format.formatDelayTime(Memory.getInstance().DelayTime));
            getNavigationLabel().EnableDownLabel = Memory.getInstance().DelayTime > Const.Delaytime_Min;
            getNavigationLabel().EnableUpLabel = Memory.getInstance().DelayTime < Const.Delaytime_Max;
        }

        public StateEngine StateEngine
        {
            get { return stateEngine; }
        }

        /// <summary>
        /// Default start-state exit simply lets the transition proceed; override it to hook leaving
        /// the start state.
        /// </summary>
        public virtual Transition.TransitionState leaveStartState(LeaveStateArgs lsa)
        {
            return Transition.TransitionState.NEXT;
        }

        public virtual Transition.TransitionState enterFinishState(EnterStateArgs esa)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// A press held for more than 1000 ms toggles between TDR_TRACE and SELECT_OPTION_PANEL,
        /// once per press, because currentlyPressed is cleared afterwards.
        /// </summary>
        public override void update()
        {
            if ((stateEngine != null) && currentlyPressed &&
                    (Util.lastEventOlderThan(lastPressEvent, 1000L))) {
                // Marks the pending release as invalid before switching states, so a long press is
                // not also handled as a normal release.
                currentlyReleaseInvalid = true;
                if (stateEngine.CurrentState == TDR_TRACE) {
                    // The option panel is entered only if it exists and the current state has a
                    // transition to it.
                    if (SELECT_OPTION_PANEL != null && stateEngine.CurrentState.existTransition(SELECT_OPTION_PANEL)) {
                        stateEngine.performTo(SELECT_OPTION_PANEL);
                    }
                } else if (stateEngine.CurrentState == SELECT_OPTION_PANEL) {
                    stateEngine.performTo(TDR_TRACE);
                }
                currentlyPressed = false;
            }
            base.update();
        }


        /// <summary>
        /// Pass-through state: advances the engine immediately and lets the transition continue.
        /// </summary>
        Transition.TransitionState inStateAdvance(InStateArgs isa)
        {
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }


        Transition.TransitionState inStateAdvanceNext(InStateArgs isa)
        {
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Shows the caption, then routes either through ARM_SETUP or straight to ARM_FINSIHED
        /// depending on whether the unit has HasSwitchArmDirect.
        /// </summary>
        Transition.TransitionState inStateSelectArmSetup(InStateArgs isa)
        {
            this.CaptionLabel.Text = getCaptionLabelMessage();
            if (Screen.getSettings().UnitSettings.HasSwitchArmDirect) {
                stateEngine.performTo(this.ARM_SETUP);
            } else {
                stateEngine.performTo(this.ARM_FINSIHED);

            }
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState inStateArmSetup(InStateArgs isa)
        {
            // switch to ARM
            if ((this.hw.Flags & 2) != 2)
                this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToARM));
            stateEngine.performTo(this.ARM_FINSIHED);
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState inStateArmFinished(InStateArgs isa)
        {
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Keeps the transition repeating (AGAIN) until the hardware action is AC_NotSwitched or
        /// AC_WaitingForNominal. Meanwhile it shows the switching message for the current action.
        /// </summary>
        Transition.TransitionState transitionWaitForSwitchOff(TransitionArgs ta)
        {
            if (this.hw.State.Action == Const.Action.AC_NotSwitched ||
                    this.hw.State.Action == Const.Action.AC_WaitingForNominal) {
                return Transition.TransitionState.NEXT;
            }
            this.InformationLabel.Text = Util.getSwitchingToMsg(this.hw.State.Action);
            return Transition.TransitionState.AGAIN;
        }

        Transition.TransitionState transitionWaitForArm(TransitionArgs ta)
        {
            // Proceeds as soon as bit 2 of hw.Flags is set. Until then, the information label
            // shows the switching text only while the action is AC_SwitchingToARM, and is
            // otherwise blank.
            if ((this.hw.Flags & 2) == 2) {
                return Transition.TransitionState.NEXT;
            }
            if (this.hw.State.Action == Const.Action.AC_SwitchingToARM) {
                this.InformationLabel.Text = Util.getSwitchingToMsg(Const.Action.AC_SwitchingToARM);
            } else {
                this.InformationLabel.Text = "";
            }
            return Transition.TransitionState.AGAIN;
        }

        /// <summary>
        /// Marks the shot as released, swaps the information box for the plot, forces a trace
        /// buffer update and clears firstMeasurementRun before advancing.
        /// </summary>
        Transition.TransitionState inStateShootReleased(InStateArgs isa)
        {
            this.shootReleased = true;
            this.InformationBox.Visible = false;
            tp.Visible = true;
            tp.TraceBufferUpdated(true);
            this.firstMeasurementRun = false;
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Resets the plot for a fresh trace (ICE mode off, first draw pending) and brings it to
        /// the front. The zoom factor is derived from the view width without raising a change
        /// event, then the engine advances.
        /// </summary>
        Transition.TransitionState inStatePrepareTracePlot(InStateArgs isa)
        {
            InformationBox.Text = "";
            InformationBox.Visible = false;
            CaptionLabel.Text = getCaptionLabelMessage();
            tp.ICEMode = false;
            tp.FirstDraw = true;
            tp.Visible = true;
            tp.BringToFront();
            this.tp.setZoomFactorWithoutChangeEvent(Util.getZoomfactorByWidth(this.tp.ViewPos.Width));
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }


        /// <summary>
        /// The short, open and unknown cable-end states share this setup. They hide and stop apb,
        /// collect garbage, offer only the OK button and show two description messages; the
        /// matching leave handlers hide both labels again.
        /// </summary>
        Transition.TransitionState enterShortCableEnd(EnterStateArgs esa)
        {
            CaptionLabel.Text = getCaptionLabelMessage();
            apb.Visible = false;
            apb.EnableTimer = false;
            GC.Collect();
            setupCurrentNavigation(DynamicStateSupportScreen.NavigationButtons.BUTTON_OK);
            navigation.Current = DynamicStateSupportScreen.Button.OK;
            InformationLabel.Text = Screen.getMessage("Locate.ShortCableEnd.Description");
            InformationSecondLabel.Text = Screen.getMessage("Locate.ShortCableEnd.Second.Description");
            return Transition.TransitionState.NEXT;
        }


        Transition.TransitionState leaveShortCableEnd(LeaveStateArgs lsa)
        {
            InformationLabel.Visible=false;
            InformationSecondLabel.Visible = false;
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState enterOpenCableEnd(EnterStateArgs esa)
        {
            CaptionLabel.Text = getCaptionLabelMessage();
            apb.Visible = false;
            apb.EnableTimer = false;
            GC.Collect();
            setupCurrentNavigation(DynamicStateSupportScreen.NavigationButtons.BUTTON_OK);
            navigation.Current = DynamicStateSupportScreen.Button.OK;
            InformationLabel.Text = Screen.getMessage("Locate.OpenCableEnd.Description");
            InformationSecondLabel.Text = Screen.getMessage("Locate.OpenCableEnd.Second.Description");
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState leaveOpenCableEnd(LeaveStateArgs lsa)
        {
            InformationLabel.Visible = false;
            InformationSecondLabel.Visible = false;
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState enterUnknownCableEnd(EnterStateArgs esa)
        {
            CaptionLabel.Text = getCaptionLabelMessage();
            apb.Visible = false;
            apb.EnableTimer = false;
            GC.Collect();
            setupCurrentNavigation(DynamicStateSupportScreen.NavigationButtons.BUTTON_OK);
            navigation.Current = DynamicStateSupportScreen.Button.OK;
            InformationLabel.Text = Screen.getMessage("Locate.UnknownCableEnd.Description");
            InformationSecondLabel.Text = Screen.getMessage("Locate.UnknownCableEnd.Second.Description");
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState leaveUnknownCableEnd(LeaveStateArgs lsa)
        {
            InformationLabel.Visible = false;
            InformationSecondLabel.Visible = false;
            return Transition.TransitionState.NEXT;
        }

        Transition.TransitionState inStateUpdateCaption(InStateArgs isa)
        {
            this.CaptionLabel.Text = getCaptionLabelMessage();
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Reads the calibration result and resets cableEndMoved. Every recognised outcome,
        /// including a missing result, goes to TDR_TRACE_CALIBRATION_RESULT, but only Short and
        /// Open also place and enable the cable-end marker.
        /// </summary>
        Transition.TransitionState inStateEvaluateCalibration(InStateArgs isa)
        {
            calibrationResult = Calibration.getInstance().CalResult;
            cableEndMoved = false;

            if (calibrationResult == null) {
                stateEngine.performTo(TDR_TRACE_CALIBRATION_RESULT);
                return Transition.TransitionState.NEXT;
            }

            if (calibrationResult.CableEnd == CableEnd.NoCable) {
                stateEngine.performTo(TDR_TRACE_CALIBRATION_RESULT);
                return Transition.TransitionState.NEXT;
            } else if (calibrationResult.CableEnd == CableEnd.OnGround) {
                stateEngine.performTo(TDR_TRACE_CALIBRATION_RESULT);
                return Transition.TransitionState.NEXT;
            } else if (calibrationResult.CableEnd == CableEnd.Short || calibrationResult.CableEnd == CableEnd.Open) {
                // The calibration reports the cable end as a buffer index, which is converted to
                // time before being forced onto the plot.
                tp.CableEndPosForce = tp.ConvertBufIdxInTime(calibrationResult.CableEndPos);
                tp.CableEndEnabled = true;
                stateEngine.performTo(TDR_TRACE_CALIBRATION_RESULT);
                return Transition.TransitionState.NEXT;
            }
            // Any other CableEnd value leaves the state engine where it is and only lets the
            // transition proceed.
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Leaving the result zooms to the calibrated range when the evaluation step set a
        /// calibrationResult.
        /// </summary>
        Transition.TransitionState leaveCalibrationResult(LeaveStateArgs lsa)
        {
            if (calibrationResult != null)
                this.zoomAutomaticToRange(calibrationResult.Range);
            return Transition.TransitionState.NEXT;
        }
    }
}
