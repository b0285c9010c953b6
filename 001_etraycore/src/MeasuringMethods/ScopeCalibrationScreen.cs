/*
 * Guides a calibration against an external oscilloscope as states layered on the base measuring
 * screen. INIT saves the pulse-width index, forces it to 0 and runs the base arming states. An
 * instruction page then asks for the coax to be connected to the oscilloscope. A trace state keeps
 * a high-sensitivity live capture running, and each knob turn steps the pulse width and re-enters
 * that state, which sends the capture command again. There is no amplitude check and the zero
 * point is left untouched. The trace state is left only through Cancel, whose FINISH disables
 * capturing and restores the saved pulse width.
 */
using System.Drawing;

namespace etray_core.MeasuringMethods
{
    internal class ScopeCalibrationScreen : MeasuringMethodScreen
    {
        protected State CALIBRATE_TDRBOARD_DESC_START;
        protected State CALIBRATE_TDRBOARD_TRACE;
        /// <summary>
        /// Pulse-width index in effect before INIT zeroed it; FINISH restores it.
        /// </summary>
        private byte orgPulseWidth;

        public ScopeCalibrationScreen(Size size, EtrayScreen etrayScreen)
            : base(etray_core.ScreenKey.ScopeCalibrationScreen, size, etrayScreen)
        {
        }

        public override void setupMeasuringMethod()
        {
            base.setupMeasuringMethod();

            // Transient state that saves and then zeroes the pulse-width index before moving
            // straight on to the base arming states.
            State CALIBRATE_TDRBOARD_INIT = new State("CALIBRATE_TDRBOARD_INIT",
                delegate(InStateArgs isa)
                {
                    orgPulseWidth = getMemory().PulseWidth.Index;
                    getMemory().PulseWidth.Index = 0;
                    isa.StateEngine.performTo(ForwardState.NEXT);
                    return Transition.TransitionState.NEXT;
                });

            // Instruction page with the trace panel hidden and Continue focused. Its routes lead
            // to the trace state or to FINISH.
            CALIBRATE_TDRBOARD_DESC_START = new State("DESC_START",
            delegate(EnterStateArgs esa)
            {
                this.tp.Visible = false;

                CaptionLabel.Text = getCaptionLabelMessage();
                InformationLabel.Text = "Connect coax to oscilloscope";
                InformationSecondLabel.Text = "Press Knob to continue";

                InformationLabel.Visible = true;
                InformationSecondLabel.Visible = true;

                setupCurrentNavigation((long)DynamicStateSupportScreen.Button.SMALL_CANCEL | (long)DynamicStateSupportScreen.Button.NEXT, DynamicStateSupportScreen.Button.NEXT);

                return Transition.TransitionState.NEXT;
            },
            delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;

                return Transition.TransitionState.NEXT;
            }
            );

            // Entered once per knob step through its own NEXT and BACK self-transitions.
            CALIBRATE_TDRBOARD_TRACE = new State("CALIBRATE_TDRBOARD_TRACE",
            delegate(EnterStateArgs esa)
            {
                // Only Cancel is offered, so a knob press in this state always reaches FINISH
                // through okReleaseEvent.
                setupCurrentNavigation((long)DynamicStateSupportScreen.Button.CANCEL, DynamicStateSupportScreen.Button.CANCEL);

                // The pulse width is shown on the information label, while the caption keeps the
                // text set on the instruction page.
                InformationLabel.Text = string.Format(" Calibrate {0}", getMemory().PulseWidth.ToString());
                InformationLabel.Visible = true;

                // A builder is created from the unit settings on each entry, and the live-update
                // command is sent again, even when the knob step did not change the width.
                Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                Capture.ICaptureConfigBuilder captureConfigBuilder = Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
                
                this.sendCaptureCMD(captureConfigBuilder.TDRLiveUpdateHighSens());

                return Transition.TransitionState.NEXT;
            },
            delegate(LeaveStateArgs lsa)
            {
                InformationSecondLabel.Visible = false;

                return Transition.TransitionState.NEXT;
            }
            );

            CALIBRATE_TDRBOARD_INIT.addNextState(new ForwardState(ForwardState.NEXT, ARM_START));

            // Replaces the base transition after arming so that it leads to the instruction page.
            ARM_FINSIHED.removeTransition();
            ARM_FINSIHED.addNextState(new ForwardState(ForwardState.NEXT, this.CALIBRATE_TDRBOARD_DESC_START));

            CALIBRATE_TDRBOARD_DESC_START.addNextState(new ForwardState(ForwardState.NEXT, this.CALIBRATE_TDRBOARD_TRACE));
            CALIBRATE_TDRBOARD_DESC_START.addNextState( this.FINISH);

            CALIBRATE_TDRBOARD_TRACE.addNextState(new ForwardState(ForwardState.NEXT, this.CALIBRATE_TDRBOARD_TRACE));
            CALIBRATE_TDRBOARD_TRACE.addNextState(new ForwardState(ForwardState.BACK, this.CALIBRATE_TDRBOARD_TRACE));
            CALIBRATE_TDRBOARD_TRACE.addNextState(this.FINISH);


            // Replaces the base FINISH: capture is disabled first, then the pulse width is
            // restored and the screen is left.
            FINISH.In = delegate(InStateArgs isa)
            {
                this.disableCapturing(true); 
                getMemory().PulseWidth.Index = orgPulseWidth;
                this.leaveScreenEvent(new ScreenEventArgs());

                return Transition.TransitionState.NEXT;
            };
            // Redirects the base START so the sequence begins with INIT.
            START.removeTransition();
            START.addNextState(new ForwardState(ForwardState.NEXT, CALIBRATE_TDRBOARD_INIT));
        }

        /// <summary>
        /// Labels for the buttons this screen uses; any other button falls back to the base
        /// description.
        /// </summary>
        protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
        {
            switch (button)
            {
                case DynamicStateSupportScreen.Button.CANCEL:
                case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                    return "Cancel";

                case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                    return "Back";

                case DynamicStateSupportScreen.Button.NEXT:
                    return "Continue";
                case DynamicStateSupportScreen.Button.OK:
                    return "OK";
            }

            return base.getButtonDescription(state, button);
        }

        /// <summary>
        /// Cancel goes to FINISH from any state, and on the instruction page Continue advances.
        /// Every other state goes to the base handler.
        /// </summary>
        public override void okReleaseEvent(object sender, System.EventArgs ea)
        {
            switch (navigation.Current)
            {
                case DynamicStateSupportScreen.Button.CANCEL:
                case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                    this.stateEngine.performTo(this.FINISH);
                    return;
            }

            if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_DESC_START)
            {

                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.NEXT:
                        this.stateEngine.performTo(ForwardState.NEXT);
                        break;
                }
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }

        /// <summary>
        /// In the trace state a knob turn steps the pulse width down, clamped at the first width,
        /// and always re-enters the trace state, so at the lower end the same width is captured
        /// again. On the instruction page it moves navigation focus; in other states it does
        /// nothing.
        /// </summary>
        public override void downPressEvent(object sender, System.EventArgs ea)
        {
            if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_TRACE)
            {
                if (getMemory().PulseWidth.hasPrev())
                    getMemory().PulseWidth.decrement();

                this.stateEngine.performTo(ForwardState.BACK);
            }
            else if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_DESC_START)
                navigation.prev();
        }

        /// <summary>
        /// Mirror of downPressEvent, clamped at the last pulse width.
        /// </summary>
        public override void upPressEvent(object sender, System.EventArgs ea)
        {
            if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_TRACE)
            {
                if (getMemory().PulseWidth.hasNext())
                    getMemory().PulseWidth.increment();

                this.stateEngine.performTo(ForwardState.NEXT);
            }
            else if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_DESC_START)
                navigation.next();
        }

        /// <summary>
        /// There is no amplitude evaluation here; signals are only passed to the base handler.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            base.processCanMessage(signal);
        }

        protected override string getCaptionLabelMessage()
        {
            return "Calibration via Oscilloscope";
        }

        /// <summary>
        /// Checks the state engine after every base update.
        /// </summary>
        public override void update()
        {
            base.update();
            stateEngine.check();
        }
    }
}
