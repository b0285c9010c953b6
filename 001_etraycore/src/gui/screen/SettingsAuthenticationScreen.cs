using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Asks for the PIN before the settings or the expert mode open. The entered PIN leaves the
    /// screen unchecked in a SetupSystemAuthenticationEventArgs; the ViewController checks it
    /// and logs the user in, or shows the failed screen.
    /// </summary>
    public class SettingsAuthenticationScreen : Screen
    {
        /// <summary>
        /// Carries the PIN as entered (plain text, never stored).
        /// </summary>
        public class SetupSystemAuthenticationEventArgs : ScreenEventArgs
        {
            public string Password { get; set; }
        }

        private SelectablePasswordLabel pinLabel;
        private bool inputDone = false;

        public SettingsAuthenticationScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SettingsAuthenticationScreen, size, etrayScreen)
        {
        }

        public override void focus()
        {
            pinLabel.startInput();
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();

            Settings settings = SettingsSingleton.getInstance();

            CaptionLabel.Text = Screen.getMessage("SettingsAuthenticationScreen.Caption");
            descriptionLabel.Text = Screen.getMessage("SettingsAuthenticationScreen.Description");

            FlowLayoutPanel flowpanel = new FlowLayoutPanel();

            pinLabel = new SelectablePasswordLabel();
            pinLabel.Font = Screen.getSettings().getDefaultFont;
            pinLabel.Size = pinLabel.GetPreferedSize("0000");
            pinLabel.Text = "0000";
            pinLabel.focusOn();
            pinLabel.inputFinished += finishedInput;
            flowpanel.Controls.Add(pinLabel);

            flowpanel.processLayout();
            flowpanel.Location = new Point(settings.DisplaySize.Width / 2 - flowpanel.GetPreferedSize.Width / 2, Util.scaledHeight(150));
            etrayScreen.Controls.Add(flowpanel);
        }

        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (!inputDone)
            {
                pinLabel.nextValue();
            }
        }

        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (!inputDone)
            {
                pinLabel.prevValue();
            }
        }

        /// <summary>
        /// Each release takes the shown digit; after the last one the PIN is handed on.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (!inputDone)
            {
                pinLabel.acceptValue();
            }
        }

        private void finishedInput(object sender, EventArgs ea)
        {
            inputDone = true;
            SetupSystemAuthenticationEventArgs sea = new SetupSystemAuthenticationEventArgs();
            sea.Password = new string(pinLabel.InputPin);
            leaveScreenEvent(sea);
        }
    }
}
