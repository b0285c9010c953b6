/*
 * Imports a locate option configuration from a fixed file at the root of a USB stick, with the
 * same USB states, cancel and finish handling as the export screen. processDoing checks that the
 * file exists and loads it into a fresh OptionAccessConfig. Only then does it replace and store
 * the settings' configuration. A missing file, a wrong unit type and an import error each show an
 * error message.
 */
using System;
using System.IO;

namespace etray_core.gui.screen {
    public class LocateConfigImportScreen : USBLogicScreen {
        public LocateConfigImportScreen(System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.LocateConfigImportScreen, size, etrayScreen) {
            caption = Screen.getMessage("LocateOptionSetup.Import");
        }

        public override void focus() {
            InformationLabel.Text = Screen.getMessage("LocateOptionSetup.Import.Description");
            InformationSecondLabel.Text = Screen.getMessage("UpdateByUsb.InsertUsbStick");
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
        }

        public override void okReleaseEvent(object sender, EventArgs ea) {
            base.okReleaseEvent(sender, ea);
            // Cancel is honoured only before a stick has been searched for. After that, OK either
            // waits (COPY) or leaves (FINISH).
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

        public override bool possibleSwitchOff() {
            return !(state == State.COPY);
        }

        override protected State processDoing() {
            try {
                FileInfo file = new FileInfo(Util.getUsbRoot() + "/etray-option-settings.xml");
                // A missing file raises no exception here: the import finishes at once with an
                // error and leaves the current configuration untouched.
                if(!file.Exists) {
                    InformationLabel.Text = "Error!";
                    InformationSecondLabel.Text = "No configuration found!";
                    enableNavigation(Navigation.OK, Button.OK);
                    return State.FINISH;
                }
                OptionAccessConfig accessConfig = new OptionAccessConfig();
                accessConfig.load(file.FullName, false);
                // This is reached only if load returned normally, so a failing import never
                // replaces the active configuration.
                Screen.getSettings().LocateOptionConfig = accessConfig;
                Screen.getSettings().LocateOptionConfig.store();
                InformationLabel.Text = "Finsihed";
                InformationSecondLabel.Visible = false;
            } catch(OptionAccessConfig.InvalidUnitTypeException) {
                InformationLabel.Text = "Error!";
                InformationSecondLabel.Text = "Incorrect unit type!";
            } catch(OptionAccessConfig.ImportException) {
                InformationLabel.Text = "Error!";
                InformationSecondLabel.Visible = false;
             }

            // Both caught errors reach this point and, like success, end with a single OK button
            // and FINISH.
            enableNavigation(Navigation.OK, Button.OK);
            return State.FINISH;
        }
    }
}
