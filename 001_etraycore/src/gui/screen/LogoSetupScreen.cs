/*
 * Offers a yes/no choice for the startup logo, preselected from the LogoEnabled setting.
 * finishScreen stores the flag and logs the change only when the choice differs from the stored
 * value. It then always leaves the screen.
 */
using System;
using System.Collections.Generic;

namespace etray_core.gui.screen {
    internal class LogoSetupScreen : DefaultRotatingSelectableValueScreen {

        /// <summary>
        /// NO is 0 and YES is 1; these are the keys placed in the values list.
        /// </summary>
        private enum Value {
            NO,
            YES,
        }

        public LogoSetupScreen(System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.LogoSettings, size, etrayScreen) {
            captionText = Screen.getMessage("LogoSettings.Caption");
            specificationText = string.Format("{0}:", Screen.getMessage("LogoSettings.Identifier"));
            values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>((int)Value.NO, Screen.getMessage("Format.No")));
            values.Add(new KeyValuePair<int, string>((int)Value.YES, Screen.getMessage("Format.Yes")));
        }

        public override void focus() {

            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea) {
                KeyValuePair<int,string> item = rl.Current;
                if(item.Key == (int)Value.NO) {
                    descriptionLabel.Text = Screen.getMessage("LogoSettings.No.Description");
                }
                if(rl.Current.Key == (int)Value.YES) {
                    descriptionLabel.Text = Screen.getMessage("LogoSettings.Yes.Description");
                }
            };
            // Preselection mirrors the stored flag: YES when the logo is enabled, NO otherwise.
            rl.DataSource.setCurrentKey(Screen.getSettings().LogoEnabled ? (int)Value.YES : (int)Value.NO);
            rl.focusOn();
        }

        public override void finishScreen() {
            KeyValuePair<int,string> item = rl.Current;
            // Example: the logo is disabled and YES is chosen, so the flag becomes true, the
            // settings are stored and one log line is written. Choosing NO while already disabled
            // writes nothing.
            if(item.Key == (int)Value.YES && !Screen.getSettings().LogoEnabled){
                Screen.getSettings().LogoEnabled = true;
                Screen.getSettings().store();
                GenericLogging logger = new GenericLogging();
                logger.AddTextToLog("Logo enabled on startup");
            } else if (item.Key == (int)Value.NO && Screen.getSettings().LogoEnabled) {
                Screen.getSettings().LogoEnabled = false;
                Screen.getSettings().store();
                GenericLogging logger = new GenericLogging();
                logger.AddTextToLog("Logo disabled on startup");
            }
            // Leaves with empty event arguments whether or not anything was saved.
            ScreenEventArgs e = new ScreenEventArgs();
            leaveScreenEvent(e);
        }

    }
}
