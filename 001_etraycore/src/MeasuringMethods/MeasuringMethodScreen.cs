using System;
using System.Windows.Forms;
using etray_core.Capture;
using etray_analyze;

namespace etray_core.MeasuringMethods
{
    /// <summary>
    /// Klasse, die Messen mit {@link HardwareController} steuert.
    /// </summary>
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        /// <summary>
        /// This method generates the OptionContext for providing the actual state of the screen to
        /// the LocateOptionConfig to decide which function keys should be disabled and which enabled.
        /// </summary>
        /// <param name="optionTyp">Only provide this optionTyp in OptionContext.</param>
        /// <returns></returns>
        protected virtual OptionAccessConfig.OptionContext getLocateContext(Const.OptionType optionTyp)
        {
            OptionAccessConfig.OptionContext context = new OptionAccessConfig.OptionContext();
            context.AfterShoot = shootReleased;
            context.IsZoomPossible = false;
            context.LiveCapteringEnabled = liveCaptureEnabled;
            context.LocateMode = executeSectionalizing ? Const.LocateMode.SECTION : Const.LocateMode.SINGLE;
            context.InICEMode = false;
            context.TextMode = false;
            context.LocateOptionTyp = optionTyp;
            context.TransformerSearchRealized = transformerSearchRealized;
            context.WorkingOnReopendTrace = reopenMode;

            context.CableEndFoundAutomatically = false;
            if (calibrationResult != null)
            {
                // The cable end counts as found automatically only when the calibration found an
                // open or short cable end. Every other result, and a missing calibration result,
                // leaves it false.
                if (calibrationResult.CableEnd == CableEnd.Open || calibrationResult.CableEnd == CableEnd.Short)
                {
                    context.CableEndFoundAutomatically = true;
                }
            }     
            context.CableEndMoved = cableEndMoved;

            if (reopenMode)
            {
                // Only in reopen mode is the reopened trace consulted, so
                // locateScreenState.ReopendTrace is read only when reopenMode is set. A trace
                // counts as multishot exactly when it carries a raw fault trace list, even an
                // empty one.
                if (locateScreenState.ReopendTrace.TraceContainer.RawFaultTraceList != null)
                {
                    context.ReopenedTraceWasMultishot = true;
                }
                else
                {
                    context.ReopenedTraceWasMultishot = false;
                }
            }
            else
            {
                context.ReopenedTraceWasMultishot = false;
            }

            context.InConfirmCableEndStep = inConfirmCableEndStep;

            // only if it is really not allowed to make a section, context must mark that sectionalizing should still be possible.
            if (executeSectionalizing)
            {
                // Sectionalizing overrides the value set from transformerSearchRealized above.
                // Forcing it true keeps the sectionalizing options selectable whenever a section
                // is being executed.
                context.TransformerSearchRealized = true;
            }

            return context;
        }

        /// <summary>
        /// Returns the adjusted zero point if the zero point was changed in the current measurement execution process; otherwise
        /// it returns the theoretical zero point (set by resolving the zero point contact).
        /// </summary>
        /// <returns></returns>
        protected virtual double getZeroPoint()
        {
            return this.getMemory().ZeroPoint;
        }

        protected override String getButtonDescription(State state, Button button)
        {
            if (state == TDR_TRACE_CALIBRATION_RESULT)
            {
                if (button == Button.SMALL_CANCEL)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.Leave");
                }
                else if (button == Button.SMALL_DIRECT1)
                {
                    return Screen.getMessage("Locate.Navigation.ReopendTrace.Cancel");
                }
                else if (button == Button.SMALL_OK1)
                {
                    // This button is deliberately left without text in this state.
                    return "";
                }
                else if (button == Button.SMALL_RETRY)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.RedoFaultTrace");
                }
                else if (button == Button.SMALL_OK2)
                {
                    // In the calibration result step the second OK confirms a moved cable end.
                    // Without a move, it ignores the proposed one.
                    if (this.cableEndMoved)
                    { return Screen.getMessage("Locate.Confirm"); }
                    else { return Screen.getMessage("Locate.Ignore"); }
                }
                else if (button == Button.OK)
                {
                    return Screen.getMessage("Locate.Confirm");
                }

                else if (button == Button.OPTION_SIMPLE)
                {
                    // The option count decides the label. With none the button has no text, with
                    // one it shows that option's own description, and with more than one it shows
                    // a generic label.
                    Int32 optionCount = Screen.getSettings().LocateOptionConfig.getAllowedOptions(Const.OptionType.SIMPLE,
                                                                                                  this.getLocateContext(Const.OptionType.SIMPLE)).Length;

                    if (optionCount == 0)
                    {
                        return "";          // without text
                    }
                    else if (optionCount == 1)
                    {
                        // in the case of only one function button: display description of option (including accelerator-label)
                        return Screen.getMessage(Util.getKeyForMenuItemDescription(Screen.getSettings().LocateOptionConfig.getAllowedOptions(Const.OptionType.SIMPLE,
                                                                                                  this.getLocateContext(Const.OptionType.SIMPLE))[0]));
                    }
                    else // more than one button:
                    {
                        return Screen.getMessage("Locate.AdjustManually");
                    }
                }
            }
            else if (state == TDR_TRACE)
            {
                if (button == Button.SMALL_CANCEL)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.Leave");
                }
                else if (button == Button.SMALL_DIRECT1)
                {
                    return Screen.getMessage("Locate.Navigation.ReopendTrace.Cancel");
                }
                else if (button == Button.SMALL_OK1)
                {
                    return "";
                }
                else if (button == Button.OPTION_SIMPLE)
                {
                    Int32 optionCount = Screen.getSettings().LocateOptionConfig.getAllowedOptions(Const.OptionType.SIMPLE,
                                                                                                      this.getLocateContext(Const.OptionType.SIMPLE)).Length;

                    if (optionCount == 0)
                    {
                        return "";          // without text
                    }
                    else if (optionCount == 1)
                    {
                        // in the case of only one function button: display description of option (including accelerator-label)
                        return Screen.getMessage(Util.getKeyForMenuItemDescription(Screen.getSettings().LocateOptionConfig.getAllowedOptions(Const.OptionType.SIMPLE,
                                                                                                  this.getLocateContext(Const.OptionType.SIMPLE))[0]));
                    }
                    else // more than one button:
                    {
                        return Screen.getMessage("Locate.AdjustManually");
                    }
                }
                else if (button == Button.SMALL_OK2)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.Next");
                }
                else if (button == Button.SMALL_RETRY)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.RedoFaultTrace");
                }
            }
                // addition for state MEASUREMENT_HV_RELEASE_BY_USER: START after HV RELEASE instead of AUTOMATIC_START
            else if (state == MEASUREMENT_HV_RELEASE_BY_USER)
            {
                if (button == Button.START)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.StartFaultTrace");
                }
                else if (button == Button.SMALL_CANCEL)
                {
                    return Screen.getMessage("Locate.Navigation.Measurement.Leave");
                }
            }
            else if (state is SelectOptionState)
            {
                if (button == Button.OK)
                {
                    // The text is shown on the real OK button, not on an option icon.
                    return Screen.getMessage("General.Continue"); // message is shown at real OK-Button
                }

                // An option button's text comes from the first icon in the list that is bound to
                // that button.
                foreach (OptionIcon icon in ((SelectOptionState)state).OptionList)
                {
                    if (icon.Button == button)
                    {
                        return icon.Description;
                    }
                }
            }
            // e.g. HV Release State with Cancel-Button.
            return base.getButtonDescription(state, button);
        }

        protected virtual String getDefaultMethodName()
        {
            // Only the BurnARM screen has its own caption. Every other screen uses the locate
            // caption.
            if (this.screenKey == ScreenKey.BurnARMScreen)
            {
                return Screen.getMessage("BurnARM.Caption");
            }
            else
            {
                return Screen.getMessage("Locate.Locate.Caption");
            }
        }

        protected override String getCaptionLabelMessage()
        {
            // The default caption is used before a state engine or current state exists.
            if (this.stateEngine == null || this.stateEngine.CurrentState == null)
            {
                return this.getDefaultMethodName();
            }

            // The cable end caption also appears in the option panel while the cable end is being
            // confirmed, so it stays visible while options are chosen.
            if (this.stateEngine.CurrentState == TDR_TRACE_CALIBRATION_RESULT ||
                (this.stateEngine.CurrentState == SELECT_OPTION_PANEL && this.inConfirmCableEndStep))
            {
                if (this.cableEndMoved)
                {
                    // The reported cable end length is measured from the zero point, not from the
                    // trace origin.
                    return String.Format(Screen.getMessage("Locate.CableEndAdjustedTo"), lengthConverter.valueToString(this.tp.CableEndPos - this.tp.ZeroPointPos));
                }
                else
                {
                    // Without a manual move, the caption reports a position only for a cable end
                    // found open or short. Every other result is shown as not clearly visible.
                    if (this.calibrationResult != null &&
                        (this.calibrationResult.CableEnd == CableEnd.Open ||
                         this.calibrationResult.CableEnd == CableEnd.Short))
                    {
                        return String.Format(Screen.getMessage("Locate.CableEndMostLikely"), lengthConverter.valueToString(this.tp.CableEndPos - this.tp.ZeroPointPos));
                    }
                    else
                    {
                        return Screen.getMessage("Locate.CableEndNotClearlyVisible");
                    }
                }
            }

            return this.getDefaultMethodName();
        }

        /// <summary>
        /// Prove, ob es im aktuellen Menü zulässig ist, das Programm zu beenden.
        /// </summary>
        /// <returns>true das Programm kann beendet werden, false else</returns>
        public override Boolean possibleSwitchOff()
        {
            // Switching off is refused while a full trace is written to USB and while high voltage
            // is released, whether automatically or by the user.
            if ((this.stateEngine.CurrentState == FUNC_FULLTRACE2USB)
                || (this.stateEngine.CurrentState == MEASUREMENT_HV_RELEASED)
                || this.stateEngine.CurrentState == this.MEASUREMENT_HV_RELEASE_BY_USER)
            {
                return false;
            }
            else
            {
                // In all other states the decision is left to the base screen.
                return base.possibleSwitchOff();
            }
        }

        protected void disableCapturing(Boolean keepPowerOn = true)
        {
            // The flag is passed unchanged to the hardware and decides whether the device stays
            // powered after stopping.
            this.hw.captureStop(keepPowerOn);
        }


        protected void sendCaptureCMD(CaptureConfig captureConfig)
        {
            // In reopen mode no capture is started, and neither the view range nor the stored
            // range changes.
            if (this.reopenMode)
            {
                // Remark: Do not start a new capturing process if a previous trace is going to be reopened.
                return;
            }
                                                               
            // The view position is truncated to whole samples.
            int start = (int)this.tp.ViewPos.Start;
            int width = (int)this.tp.ViewPos.Width;
            this.sendCaptureCMD(start, width, captureConfig);
        }

        /// <summary>
        /// Send the command to the measuring device depending on current mode, start, width and the capture configuration.
        /// </summary>
        /// <param name="captureConfig">The capture options, that are valid for this capturing.</param>
        /// The selected Range is also saved in memory for use after recapturing a trace (e.g. for setting cable end).
        protected void sendCaptureCMD(int start, int width, CaptureConfig captureConfig)
        {
            // Live-update handling is attached to the plotter before the range is computed,
            // drawing with a single layer.
            DrawModeLayerSelector drawModeLayerSelector = new DrawModeLayerSelector(tp, GraphicalTracePlotter.DrawMode.DRAW_WITH_ONE_LAYER);
            LiveUpdateVisitor liveUpdateVisitor = new LiveUpdateVisitor(drawModeLayerSelector);
            captureConfig.acceptCaptureOptionVisitor(liveUpdateVisitor);

            // get hardware information
            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
            bool iceMode = Memory.getInstance().IsIceMode;

            this._range = RangeFactory.createRange(captureBoardType, extendedRange, iceMode);
            // This first request sizes the range for the unrounded width so that SamplesPerTrace
            // is valid for the rounding strategy on the next line. The request is repeated below
            // with the final trace time.
            this._range.requestTraceTimeUSec(width * this._range.MIN_SAMPLE_PERIOD_USEC);
            IRangeRoundingStrategy rangeRoundingStrategy = RangeRoundingFactory.createRangeRoundingStrategy(captureBoardType);
            int rangeRoundingFactor = rangeRoundingStrategy.calculateRangeRoundingFactor(width, this._range.SamplesPerTrace);

            // korrektur für die darstellung auf dem interface, wenn range von einem anderen range übernommen wurde.
            // damit es die gleiche time per trace hat, dann ist auch die width gleich.
            if (Memory.getInstance().RequestRange != null)
            {
                // A range carried over from another range takes precedence over the rounded width,
                // so the new trace has the same time per trace and therefore the same displayed
                // width.
                this._range.requestTraceTimeUSec(Memory.getInstance().RequestRange.TraceTimeUSec);
                // The carried-over range is used for one capture only. Clearing it makes the next
                // capture fall back to the rounded width.
                Memory.getInstance().RequestRange = null;
            }
            else
            {
                // The final trace time is rounding factor times width times the minimum sample
                // period. For example, a width of 1000 with a minimum period of 0.01 µs and a
                // factor of 2 requests 20 µs.
                this._range.requestTraceTimeUSec(rangeRoundingFactor * width * this._range.MIN_SAMPLE_PERIOD_USEC);
            }

            AbstractRangeVisitor rangeVisitor = new RangeVisitor(this.tp.Width);

            FullCaptureOptionVisitorParams fullCaptureOptionVisitorParams = new FullCaptureOptionVisitorParams(start,
                                                                                                          this._range,
                                                                                                          rangeVisitor);
            FullCaptureOptionVisitor fullCaptureop = FullCaptureOptionVisitorFactory.createFullCaptureOptionVisitor(fullCaptureOptionVisitorParams,
                                                                                                                    captureBoardType);
            // The board-specific visitor may change the start, the range and the range visitor for
            // the selected options. All three are read back below, and the range visitor is
            // applied only after that.
            captureConfig.acceptCaptureOptionVisitor(fullCaptureop);
            
            start = fullCaptureop.Start;
            this._range = fullCaptureop.Range;
            rangeVisitor = fullCaptureop.RangeVisitor;
            // The range is applied to the visitor only after the visitor has been replaced, so its
            // Step matches the range that is actually sent.
            this._range.accept(rangeVisitor);

            CaptureOptionCollector captureOptionCollector = CaptureOptionCollectorFactory.createLiveUpdateCollector(liveCaptureEnabled);
            captureConfig.acceptCaptureOptionVisitor(captureOptionCollector);

            // Only the options gathered by the live-update collector are passed to the hardware.
            // The parameter is reassigned, so the caller's own CaptureConfig object is not
            // replaced.
            captureConfig = new CaptureConfig(captureOptionCollector.CollectedCaptureOptions);

            // update range in memory
            this.getMemory().CurrentRange = this._range;

            CaptureParameters captureParams = new CaptureParameters(rangeVisitor.Step,
                                                       start,
                                                       this._range,
                                                       this._gain,
                                                       this.getMemory().PulseWidth,
                                                       this.getMemory().DelayTime,
                                                       captureConfig,
                                                       true);

            this.hw.capture(captureParams);
        }

        protected String convertSecondsToTimeString(Int64 seconds)
        {
            String time = "";

            // Durations above 60 seconds are shown in whole minutes, truncated by integer
            // division. For example, 125 becomes "2min", while exactly 60 stays "60s".
            if (seconds > 60)
            {
                time = String.Format("{0:0}min", seconds / 60);
            }
            else
            {
                time = String.Format("{0:0}s", seconds);
            }

            return time;
        }   
    }
}
