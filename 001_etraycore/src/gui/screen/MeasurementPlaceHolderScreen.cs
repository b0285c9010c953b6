/*
 * Displays a fixed notice that a measurement function is not available, with only the OK
 * navigation enabled. The caption and both information lines are set once in initializeScreen as
 * literal text rather than through message keys.
 */
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen {
    class MeasurementPlaceHolderScreen : DefaultMessageScreen {

        private HardwareController hw;

        public MeasurementPlaceHolderScreen(Size size, EtrayScreen etrayScreen)                      
            : base(ScreenKey.MeasurementPlaceHolderScreen, size, etrayScreen) {
        }

        public override void initializeScreen() {
            base.initializeScreen();
            hw = HardwareControllerSingleton.getInstance();
            this.enableNavigation(DefaultMessageScreen.Navigation.OK, DefaultMessageScreen.Button.OK);
            this.CaptionLabel.Text = "Not available";
            this.InformationLabel.Text = "Function not implemented!";
            this.InformationSecondLabel.Text = "Will be come in a next firmware version.";
        }
    }
}
