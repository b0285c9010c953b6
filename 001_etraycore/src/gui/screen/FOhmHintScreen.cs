/*
 * Shows a hint screen whose caption and three text lines are filled from message keys according to
 * the hardware controller's safety circuit state. The controller is fetched in initializeScreen,
 * which must run before update, and only the OK navigation is enabled.
 */
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen {
    class FOhmHintScreen : DefaultMessageScreen {
        private HardwareController hw;
        public FOhmHintScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FOhmHintScreen, size, etrayScreen) {
        }

        public override void initializeScreen() {
            base.initializeScreen();
            hw = HardwareControllerSingleton.getInstance();
            this.enableNavigation(DefaultMessageScreen.Navigation.OK, DefaultMessageScreen.Button.OK);
        }

        /// <summary>
        /// Picks between two message sets. The fail set is used when Safety equals SC_FOHM, and the
        /// OK set for any other value except SC_UNKNOWN. For SC_UNKNOWN nothing is assigned, so the
        /// labels keep whatever text they already hold.
        /// </summary>
        public override void update() {
            if (hw.SafetyCircit.Safety == Const.Security.SC_FOHM) {
                this.CaptionLabel.Text = getMessage("Warning.FOhm.Fail.Caption");
                this.InformationLabel.Text = getMessage("Warning.FOhm.Fail.First");
                this.InformationSecondLabel.Text = getMessage("Warning.FOhm.Fail.Second");
                this.descriptionLabel.Text = getMessage("Warning.FOhm.Fail.Description");
            } else if (hw.SafetyCircit.Safety != Const.Security.SC_UNKNOWN) {
                this.CaptionLabel.Text = getMessage("Warning.FOhm.Ok.Caption");
                this.InformationLabel.Text = getMessage("Warning.FOhm.Ok.First");
                this.InformationSecondLabel.Text = getMessage("Warning.FOhm.Ok.Second");
                this.descriptionLabel.Text = getMessage("Warning.FOhm.Ok.Description");
            }
        }
        
    }
}
