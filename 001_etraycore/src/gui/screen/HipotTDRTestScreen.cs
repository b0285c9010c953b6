using System;
using System.Drawing;


namespace etray_core.gui.screen
{
    /// <summary>
    /// This screen makes a hipot test. The main difference between this Screen and the
    /// Measurement screen is that the result is directed to the screen and not to a database.
    /// </summary>
    class HipotTDRTestScreen : DefaultStepByStepScreen
    {
        /// <summary>
        /// Passed to every step state; it is never set to true in this class.
        /// </summary>
        private Boolean withSteps = false;
        
        /// <summary>Create HipotTDRTestScreen.</summary>
        public HipotTDRTestScreen(Size size, EtrayScreen etrayScreen) :
            base(ScreenKey.HipotTDRTestScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            this.CaptionLabel.Text = Screen.getMessage("Hipot.Caption");
        }

        protected override void setupMeasuringMethod()
        {
            base.setupMeasuringMethod();

            etray_core.Mode mode = Instructions.getInstance().Instruction.getModeByKey("hipot");
            bool hasStepByStep = mode.containsStepByStepInstructions;
            

            // The step-by-step branch is removed so START only leads into the chained actions
            // below.
            START.removeTransition("STEP_BY_STEP");

            State prevStep = START;
            State step;
            // Actions are chained in the dictionary's enumeration order, each forwarding to the
            // next after its dialog.
            foreach (etray_core.Action s in mode.Actions.Values)
            {
                step = createStepState(s, true, prevStep, FINISH, withSteps);

                prevStep.addNextState(new ForwardState("AFTER_ACTION_DIALOG", step));

                prevStep = step;
            }
            // The last action, or START itself when there are no actions, forwards to FINISH.
            prevStep.addNextState(new ForwardState("AFTER_ACTION_DIALOG", FINISH));
        }
    }
}
