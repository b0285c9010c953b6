/*
 * Lets the user pick the default run mode from the Development and Production values of
 * Settings.RunMode, keyed by their integer enum values. focus attaches a handler that rewrites the
 * description label on each value change, then loads the stored mode, which fires that handler
 * once. finishScreen stores the selection on every exit and writes the new mode to the log.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class RunModeScreen : DefaultRotatingSelectableValueScreen {

        public RunModeScreen(System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.RunModeScreen, size, etrayScreen) {
            this.captionText = "Run Mode";
            this.values = new List<KeyValuePair<Int32, String>>();
            this.values.Add(new KeyValuePair<Int32, String>(Convert.ToInt32(Settings.RunMode.Development), Settings.RunMode.Development.ToString()));
            this.values.Add(new KeyValuePair<Int32, String>(Convert.ToInt32(Settings.RunMode.Production), Settings.RunMode.Production.ToString()));
        }

        public override void focus() {            
            // Keys 0 and 1 each set a run mode name as the label text; any other key clears the
            // label.
            this.rl.DataSource.valueChanged += delegate(object sender, EventArgs ea) {
                switch (this.rl.DataSource.getCurrentKey()) {
                    case 0:
                        this.descriptionLabel.Text = Settings.RunMode.Production.ToString();
                        break;
                    case 1:
                        this.descriptionLabel.Text = Settings.RunMode.Development.ToString();
                        break;
                    default:
                        this.descriptionLabel.Text = "";
                        break;
                }
            };
            this.rl.DataSource.setCurrentKey((Int32)Screen.getSettings().DefaultRunMode);
            this.rl.focusOn();
        }

        public override void finishScreen() {
            // The int key is cast straight back to Settings.RunMode.
            Screen.getSettings().DefaultRunMode = (Settings.RunMode) this.rl.Current.Key;
            Screen.getSettings().store();
            new GenericLogging().AddTextToLog("Run mode set to " + Screen.getSettings().DefaultRunMode.ToString());
            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
