/*
 * Adds a trigger-driven capture sequence to the ICE measuring screen. After INITIALIZED, the user
 * is asked to set direct mode and press OK, which leads to RELEASE_SHOOT. That state sends an ICE
 * capture configuration built for the unit's capture board and unit type, then prompts to release
 * HV. CAN signals drive the rest: SI_TDRTRIGGERED moves RELEASE_SHOOT to TRIGGERED_PROCESSING, and
 * SI_TDR_SYNCBUF in either state stores a fault trace and moves to MEASUREMENT_TRIGGER_RECEIVED.
 * OK in those two states aborts to TEST_ABORTED, which stops capture and offers retry or exit.
 * Button labels and up and down handling follow the same states.
 */
using System;
using etray_core.Capture;

using System.Windows.Forms;
using System.Drawing;



namespace etray_core.MeasuringMethods
{
    class TDRICE : ICE
    {
        /// <summary>
        /// Created in setupMeasuringMethod; the event handlers compare the engine's current state
        /// against these references.
        /// </summary>
        protected State DIRECT_REQUEST;

        protected State RELEASE_SHOOT;
        protected State TRIGGERED_PROCESSING;
        protected State TEST_ABORTED;


        public TDRICE(Size size, EtrayScreen etrayScreen) : base(ScreenKey.TDRICE, size, etrayScreen) {
        }

        public TDRICE(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base( screenKey, size, etrayScreen ) {
        }


        public override void initializeScreen(ScreenStatePersistenz sea) {
            // sea must be a ScreenKeyValueMap; for any other ScreenStatePersistenz the cast throws
            // InvalidCastException.
            ScreenKeyValueMap kvm = (ScreenKeyValueMap) sea;

            base.initializeScreen(sea);


            // The key is checked before it is read, so a missing flag keeps the default start.
            // Only a stored true makes the engine start at MEASUREMENT_HV_RELEASE_START.
            if (kvm.ContainsKey(MeasuringMethodScreen.KEY_CHARGED_UP) && (Boolean)kvm.Value(MeasuringMethodScreen.KEY_CHARGED_UP)) {
                stateEngine.setStartState(MEASUREMENT_HV_RELEASE_START);
            }
        }


        public override void processCanMessage(IOBoard.Signal signal) {
            if (signal.SignalTyp == Const.Signal.SI_TDR_SYNCBUF) { //probe needle in
                if (stateEngine.CurrentState == RELEASE_SHOOT ||
                    stateEngine.CurrentState == TRIGGERED_PROCESSING) {

                    // The trace is cloned and its gain index recorded before the state change, so
                    // the fault trace holds the data present when the signal arrived.
                    traceContainer.FaultTrace = traceDataSource.CloneTraceData();
                    traceContainer.FaultTrace.GainIndex = _gain.Index;
                    stateEngine.performTo(MEASUREMENT_TRIGGER_RECEIVED);
                }
            }

            if (signal.SignalTyp == Const.Signal.SI_TDRTRIGGERED) {
                // A trigger that arrives outside RELEASE_SHOOT is dropped here, and it is not
                // passed to the base class either.
                if (stateEngine.CurrentState == RELEASE_SHOOT) {
                    stateEngine.performTo(TRIGGERED_PROCESSING);
                }

            } else {
                // Only SI_TDRTRIGGERED is kept from the base class; every other signal, whether or
                // not it was handled above, is passed on.
                base.processCanMessage(signal);
            }
        }



        /// <summary>
        /// Labels are changed only for the three states and buttons listed below; everything else
        /// falls back to the base description.
        /// </summary>
        protected override string getButtonDescription(State state, Button button) {

            if (state == RELEASE_SHOOT) {
                switch (button) {
                    case Button.CANCEL: return Screen.getMessage("General.Cancel");
                    default: return base.getButtonDescription(state, button);
                }
            } else if (state == TRIGGERED_PROCESSING) {
                switch (button) {
                    case Button.CANCEL: return Screen.getMessage("General.Cancel");
                    default: return base.getButtonDescription(state, button);
                }
            } else if (state == TEST_ABORTED) {
                switch (button) {
                    case Button.SMALL_RETRY: return Screen.getMessage("General.Retry");
                    case Button.OK: return Screen.getMessage("General.Exit");
                    default: return base.getButtonDescription(state, button);
                }
            } else {
                return base.getButtonDescription(state, button);
            }
        }

        public override void setupMeasuringMethod() {
            base.setupMeasuringMethod();


            // DIRECT_REQUEST has no in-state handler. It waits for OK, which okReleaseEvent turns
            // into performNext.
            DIRECT_REQUEST = new State("DIRECT_REQUEST",

            delegate(EnterStateArgs esa) {

                CaptionLabel.Text = getCaptionLabelMessage();

                InformationLabel.Text = Screen.getMessage("General.SetToDirect");
                InformationSecondLabel.Text = Screen.getMessage("General.PressKnobToContinue");

                setupCurrentNavigation(64L /* OK */, Button.OK);

                return Transition.TransitionState.NEXT;
            },
            null,
            delegate(LeaveStateArgs lsa) {

                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                return Transition.TransitionState.NEXT;
            }
            );

            INITIALIZED.addNextState(DIRECT_REQUEST);


            RELEASE_SHOOT = new State("RELEASE_SHOOT",

            delegate(EnterStateArgs esa) {

                // The screen setup and the capture command happen only on the first run of the
                // enter handler. Later runs, caused by returning AGAIN, only test the wait
                // condition below.
                if (esa.isFirstRun) {


                    tp.Visible = false;
                    InformationBox.Text = "";
                    InformationBox.Visible = false;
                    InformationLabel.Visible = false;
                    InformationSecondLabel.Visible = false;
                    setupCurrentNavigation(BUTTON_DISABLE_ALL);

                    apb.Text = Screen.getMessage("General.Processing");
                    apb.Visible = true;
                    apb.EnableTimer = true;



                    Const.CaptureBoardType captureBoardType =
                        SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;

                    Const.UnitType unitType =
                        SettingsSingleton.getInstance().UnitSettings.UnitType;


                    // The builder is chosen for the pair of capture board type and unit type from
                    // the unit settings, so the ICE configuration sent matches that hardware.
                    ICaptureConfigBuilder captureConfigBuilder =
                        CaptureConfigBuilderFactory
                        .createCaptureConfigBuilder(captureBoardType, unitType);


                    sendCaptureCMD(captureConfigBuilder.ICE());

                }


                // Both conditions must hold. For example, at Run 6 with
                // Util.lastEventOlderThan(esa.Since, 3000) true, the release prompt is shown and
                // NEXT is returned; at Run 5 or lower, AGAIN is returned whatever the time.
                if (esa.Run > 5 && Util.lastEventOlderThan(esa.Since, 3000)) {

                    apb.Visible = false;
                    apb.EnableTimer = false;

                    InformationLabel.SolidBrush = Const.SolidBrush.Text;
                    InformationLabel.Text = Screen.getMessage("General.ReleaseHV");
                    InformationSecondLabel.Text = Screen.getMessage("General.WaitingForTrigger") + " ...";
                    InformationLabel.Visible = true;
                    InformationSecondLabel.Visible = true;
                    setupCurrentNavigation(4L, Button.CANCEL);



                    return Transition.TransitionState.NEXT;
                } else {

                    return Transition.TransitionState.AGAIN;
                }
            },
            delegate(LeaveStateArgs lsa) {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                return Transition.TransitionState.NEXT;
            }
            );

            DIRECT_REQUEST.addNextState(RELEASE_SHOOT);




            /* Capture done, mostly updating the screen a bit. */
            TRIGGERED_PROCESSING = new State("TRIGGERED_PROCESSING",

            delegate(EnterStateArgs esa) {
                // Shows the progress bar again and keeps Cancel available; the leave handler below
                // hides the bar and stops its timer.
                tp.Visible = false;
                apb.Text = Screen.getMessage("General.Processing");
                apb.Visible = true;
                apb.EnableTimer = true;

                setupCurrentNavigation(4L, Button.CANCEL);

                return Transition.TransitionState.NEXT;
            },
            delegate(LeaveStateArgs lsa) {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                apb.Visible = false;
                apb.EnableTimer = false;
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                return Transition.TransitionState.NEXT;
            }
            );




            TEST_ABORTED = new State("TEST_ABORTED",

            delegate(EnterStateArgs esa) {

                // Stops the capture that RELEASE_SHOOT started, then shows the abort message in
                // red, with Retry and Exit labels from getButtonDescription.
                hw.captureStop(false);
                InformationLabel.SolidBrush = Const.SolidBrush.SignalRed;
                InformationLabel.Text = Screen.getMessage("General.TestStopped");
                InformationSecondLabel.Text = "Control HV-State";

                InformationLabel.Visible = true;
                InformationSecondLabel.Visible = true;
                setupCurrentNavigation(96L, Button.OK);

                return Transition.TransitionState.NEXT;
            }
            );

            // These links back the performTo calls in okReleaseEvent and processCanMessage: cancel
            // leads to TEST_ABORTED, the trigger leads to TRIGGERED_PROCESSING, and retry leads
            // back to RELEASE_SHOOT.
            RELEASE_SHOOT.addNextState(TEST_ABORTED);
            RELEASE_SHOOT.addNextState(TRIGGERED_PROCESSING);

            TRIGGERED_PROCESSING.addNextState(TEST_ABORTED);

            TEST_ABORTED.addNextState(RELEASE_SHOOT);

            // A retry from TDR_TRACE goes back to RELEASE_SHOOT. Only the middle handler acts,
            // setting tp.Visible to false, as RELEASE_SHOOT's first run also does.
            TDR_TRACE.addNextState(RELEASE_SHOOT,
            null,
            delegate(TransitionArgs ta) {
                tp.Visible = false;
                return Transition.TransitionState.NEXT;
            }, null);




            // Both capture states can reach MEASUREMENT_TRIGGER_RECEIVED, which matches the
            // SI_TDR_SYNCBUF handling in processCanMessage.
            RELEASE_SHOOT.addNextState(MEASUREMENT_TRIGGER_RECEIVED);
            TRIGGERED_PROCESSING.addNextState(MEASUREMENT_TRIGGER_RECEIVED);
        }


        public override void okReleaseEvent(object sender, System.EventArgs ea) {

            // A release marked invalid is ignored entirely, and currentlyPressed is left as it
            // was.
            if (currentlyReleaseInvalid) return;
            currentlyPressed = false;

            if (stateEngine.CurrentState == DIRECT_REQUEST) {
                stateEngine.performNext();
                return;
            }


            // In both capture states, OK works as the Cancel button that they set up, so a release
            // aborts the test.
            if (stateEngine.CurrentState == RELEASE_SHOOT) {
                stateEngine.performTo(TEST_ABORTED);
                return;
            }

            if (stateEngine.CurrentState == TRIGGERED_PROCESSING) {
                stateEngine.performTo(TEST_ABORTED);
                return;
            }

            // After a trace is shown, SMALL_RETRY shoots again, and any other selection goes to
            // the base handler.
            if (stateEngine.CurrentState == TDR_TRACE) {
                Button b = navigation.Current;

                switch (b) {
                    case Button.SMALL_RETRY: stateEngine.performTo(RELEASE_SHOOT); break;
                    default: base.okReleaseEvent(sender, ea); break;
                }
                return;
            }

            // Only Retry and Exit act here, and any other selected button is ignored. Every branch
            // above returns, so the base handler at the end runs only for states not handled here.
            if (stateEngine.CurrentState == TEST_ABORTED) {
                Button b = navigation.Current;

                switch (b) {
                    case Button.SMALL_RETRY: stateEngine.performTo(RELEASE_SHOOT); break;
                    case Button.OK: leaveScreenEvent(new OkScreenEventArgs()); break;
                }
                return;
            }

            base.okReleaseEvent(sender, ea);
        }


        public override void upPressEvent(object sender, EventArgs ea) {
            // In TEST_ABORTED, the up and down keys move the selection that okReleaseEvent reads
            // through navigation.Current. A list state handles the key itself.
            if (stateEngine.CurrentState == TEST_ABORTED) {
                navigation.next();
            } else if (stateEngine.CurrentState is ShowListState) {
                ((ShowListState)stateEngine.CurrentState).upPressEvent(sender, ea);
            } else {
                base.upPressEvent(sender, ea);
            }
        }


        public override void downPressEvent(object sender, EventArgs ea) {
            if (stateEngine.CurrentState == TEST_ABORTED) {
                navigation.prev();
            } else if (stateEngine.CurrentState is ShowListState) {
                ((ShowListState)stateEngine.CurrentState).downPressEvent(sender, ea);
            } else {
                base.downPressEvent(sender, ea);
            }
        }





        /// <summary>
        /// stateEngine.check runs after base.update each time the screen updates, and it runs in
        /// every state.
        /// </summary>
        public override void update() {
            base.update();

            stateEngine.check();
        }
    }
}
