/*
 * Exports the locate option configuration to a fixed file at the root of a USB stick, following
 * the state flow of its USB base screen. focus shows the prompt, and processDoing does the write
 * and always ends in FINISH. okReleaseEvent leaves with cancel before a stick is found, or with OK
 * once the export is finished.
 */
using System;
namespace etray_core.gui.screen {
    public class LocateConfigExportScreen : USBLogicScreen {
        public LocateConfigExportScreen(System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.LocateConfigExportScreen, size, etrayScreen) {
            caption = Screen.getMessage("LocateOptionSetup.Export");
        }

        public override void focus() {
            InformationLabel.Text = Screen.getMessage("LocateOptionSetup.Export.Description");
            InformationSecondLabel.Text = Screen.getMessage("UpdateByUsb.InsertUsbStick");
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
        }

        public override void okReleaseEvent(object sender, EventArgs ea) {
            // The base handler runs first, so the state checks below see any change it made.
            base.okReleaseEvent(sender, ea);
            // Before the stick is searched (USB_UNKNOWN), cancel leaves without exporting.
            if(state == State.USB_UNKNOWN && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL) {
                CancelScreenEventArgs e = new CancelScreenEventArgs();
                leaveScreenEvent(e);
                return;
            }
            if(state == State.COPY) {
                return;
            }
            if(state == State.FINISH) {
                OkScreenEventArgs e = new OkScreenEventArgs();
                leaveScreenEvent(e);
            }
        }

        /// <summary>
        /// Switching off is refused only while the copy is running.
        /// </summary>
        public override bool possibleSwitchOff() {
            return !(state == State.COPY);
        }

        override protected State processDoing() {
            try {
                Screen.getSettings().LocateOptionConfig.store(Util.getUsbRoot() + "/etray-option-settings.xml");
                InformationLabel.Text = Screen.getMessage("CopyToUsb.ExportFinish");
                InformationSecondLabel.Visible = false;
            } catch (Exception) {
                InformationLabel.Text = Screen.getMessage("CopyToUsb.Error");
                InformationSecondLabel.Visible = false;
            }
            enableNavigation(Navigation.OK, Button.OK);
            return State.FINISH;
        }

        public override void update() {
            base.update();
            // Keeps the OK-only navigation in place each time the screen updates after finishing.
            if(state == State.FINISH) {
                enableNavigation(Navigation.OK, Button.OK);
            }
        }
    }
}
