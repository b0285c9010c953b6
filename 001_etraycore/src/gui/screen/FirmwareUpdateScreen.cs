/*
 * Displays firmware update progress by reading the hardware controller's state on each update call
 * and mapping it to a title on an animated progress bar and a step text below it. initializeScreen
 * builds the bar and a cancel image, both hidden, and focus shows the bar and starts its timer. A
 * prepare flag kept between update calls turns false once the Program state is seen, so bootloader
 * and connection steps are titled Prepare before programming and Finish after it. Any state
 * outside the listed sequence leaves the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen {
    class FirmwareUpdateScreen : DefaultMessageScreen {

        private AnimatedProgressBar apb;
        private SelectableImageLabel sil;
        private HardwareController hw;
        /// <summary>
        /// Starts true and is cleared by update on the first Program state; no code here sets it
        /// back to true.
        /// </summary>
        private bool prepare = true;
        
        public FirmwareUpdateScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FirmwareUpdateScreen, size, etrayScreen) {
            this.caption = "Firmware update";
        }

        public override void initializeScreen() {
            base.initializeScreen();
            this.InformationLabel.Visible = false;
            this.InformationSecondLabel.Location = new Point(this.InformationSecondLabel.Location.X, this.InformationSecondLabel.Location.Y + 40);
            hw = HardwareControllerSingleton.getInstance();
            this.apb = new AnimatedProgressBar();
            this.apb.Font = getSettings().getDefaultFont;
            this.apb.Text = getMessage("ShutdownUnit.Info");
            // Width is the bar's preferred width plus a scaled margin of 50, and height is fixed
            // at 96. The next line centres it on the display: for an 800-wide display and a
            // 300-wide bar, X = 400 - 150 = 250.
            this.apb.Size = new Size(this.apb.GetPreferedSize().Width + Util.scaledWidth(50), 96);
            this.apb.Location = new Point(getSettings().DisplaySize.Width / 2 - apb.Size.Width / 2, getSettings().DisplaySize.Height / 2 - apb.Size.Height / 2);
            this.apb.Visible = false;
            // The bar's timer stays off until focus enables it.
            apb.EnableTimer = false;

            this.sil = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            this.sil.Selected = true;
            // Centres the cancel image horizontally, with its bottom edge a scaled 50 pixels above
            // the bottom of the display.
            this.sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, getSettings().DisplaySize.Height - Util.scaledHeight(50) - sil.Size.Height);
            this.sil.Visible = false;

            // Both controls go into the shared etrayScreen container while still hidden. focus
            // later shows the bar, and update shows the cancel image only in the verify states.
            this.etrayScreen.Controls.Add(this.apb);
            this.etrayScreen.Controls.Add(this.sil);
        }

        public override void focus() {
            apb.Visible = true;
            apb.EnableTimer = true;
            this.InformationLabel.Visible = false;
            // Clears the step text so nothing is shown in that line until update fills it.
            this.InformationSecondLabel.Text = "";
        }

        public override void okReleaseEvent(System.Object sender, EventArgs ea) {
            // Calls cancelVerify on OK release whatever the current state is. The cancel image,
            // marked selected, is made visible by update only during the verify states.
            hw.cancelVerify();
        }

        public override void update() {
            int pp = 0;
            string displayText = "";
            string title = "";
            bool displayCancel = false;
            int pageOverall;

            switch (hw.HardwareState) {
                case HardwareState.EnableBootloader:
                    title = prepare ? "Prepare" : "Finish";
                    displayText = "Enable bootloader";
                    break;
                case HardwareState.StartBootloader:
                    title = prepare ? "Prepare" : "Finish";
                    displayText = "Start bootloader";
                    break;
                case HardwareState.ConnectToBootloader:
                    title = prepare ? "Prepare" : "Finish";
                    displayText = "Connect to bootloader";
                    break;
                case HardwareState.DisableBootloader:
                    title = prepare ? "Prepare" : "Finish";
                    displayText = "Disable bootloader";
                    break;
                // Clears prepare so every later bootloader or connection state is titled Finish.
                // The percentage uses integer division after multiplying by 100: 37 of 148 pages
                // gives 3700 / 148 = 25, and 147 of 148 gives 99, not 100.
                case HardwareState.Program:
                    prepare = false;
                    pageOverall = hw.PagesOverall;
                    // When the controller reports zero pages, the division is skipped and the
                    // title shows 0%.
                    if (pageOverall == 0) {
                        pp = 0;
                    } else {
                        pp = hw.PageProgress * 100 / pageOverall;
                    }
                    title = String.Format("Program {0}%", pp);
                    displayText = "";
                    break;
                case HardwareState.Verify:
                // The three verify states share one percentage calculation and are the only states
                // that set displayCancel. prepare is left as it is here.
                case HardwareState.Verify_SwitchToUpper64K:
                case HardwareState.Verify_ConfirmSwitchToUpper64K:
                    pageOverall = hw.PagesOverall;
                    if (pageOverall == 0) {
                        pp = 0;
                    } else {
                        pp = hw.PageProgress * 100 / pageOverall;
                    }
                    displayCancel = true;
                    title = String.Format("Verify {0}%", pp);
                    displayText = "";
                    break;
                case HardwareState.ConnectToFirmware:
                    title = prepare ? "Prepare" : "Finish";
                    displayText = "Connect to firmware";
                    break;
                case HardwareState.ResetPerformed:
                    title = prepare ? "Prepare" : "Finish";
                    displayText = "Perform reset";
                    break;
                default:
                    // Any state not listed ends the screen and returns before any control is
                    // touched.
                    this.leaveScreenEvent(new ScreenEventArgs());
                    return;
            }

            // Each property below is assigned only when its value differs, so repeated updates in
            // an unchanged state leave the controls as they are. A null Text counts as different.
            if (this.sil.Visible != displayCancel) {
                this.sil.Visible = displayCancel;
            }
            if (InformationSecondLabel.Text == null || !displayText.Equals(InformationSecondLabel.Text)) {
                this.InformationSecondLabel.Text = displayText;
            }
            if (apb.Text == null || !title.Equals(apb.Text)) {
                this.apb.Text = title;
            }
            // The second line becomes visible on the first update that gets this far and is not
            // hidden again by update.
            if (!this.InformationSecondLabel.Visible) {
                this.InformationSecondLabel.Visible = true;
            }

        }

        public override void processError() {
        }

        public override void processFinish() {
        }

    }
}
