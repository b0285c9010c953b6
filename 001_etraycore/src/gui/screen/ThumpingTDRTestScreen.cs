/*
 * Builds the thumping measurement as a straight chain of states. After the base setup, START loses
 * its step-by-step transition and each action of the "thumping" mode becomes one step state. Each
 * state forwards on "AFTER_ACTION_DIALOG" to the next, and the last forwards to FINISH.
 */
using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    class ThumpingTDRTestScreen : DefaultStepByStepScreen
    {
        private Boolean withSteps = false;

        /// <summary>Create ThumpingTDRTestScreen.</summary>
        public ThumpingTDRTestScreen(Size size, EtrayScreen etrayScreen) :
            base(ScreenKey.ThumpingTDRTestScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            this.CaptionLabel.Text = Screen.getMessage("MainScreen.Navigation.Measurement.Thumping");
        }

        protected override void setupMeasuringMethod()
        {
            base.setupMeasuringMethod();

            etray_core.Mode mode = Instructions.getInstance().Instruction.getModeByKey("thumping");
            bool hasStepByStep = mode.containsStepByStepInstructions;

            // Dropped so that START leads into the chain of action states built below.
            START.removeTransition("STEP_BY_STEP");

            State prevStep = START;
            State step;
            foreach (etray_core.Action s in mode.Actions.Values)
            {
                // Each step gets the previous state and FINISH as neighbours; withSteps is false
                // here.
                step = createStepState(s, true, prevStep, FINISH, withSteps);

                prevStep.addNextState(new ForwardState("AFTER_ACTION_DIALOG", step));

                prevStep = step;
            }
            // With no actions in the mode, prevStep is still START, so START forwards straight to
            // FINISH.
            prevStep.addNextState(new ForwardState("AFTER_ACTION_DIALOG", FINISH));
        }
    }
}
