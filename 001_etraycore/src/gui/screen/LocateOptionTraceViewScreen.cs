/*
 * Settings screen that lets the user pick the trace view, Graphic (key 1) or Text (key 2).
 * initializeScreen fills the choices and subscribes a handler that shows the selected view in the
 * description label. It then preselects the stored setting and keeps the list hidden until focus
 * shows it. finishScreen saves the settings only when the choice differs from the stored one, then
 * leaves the screen.
 */
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen {
    class LocateOptionTraceViewScreen : DefaultRotatingSelectableValueScreen {

        public LocateOptionTraceViewScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.LocateOptionTraceViewScreen, size, etrayScreen) { }

        public override void focus() {
            this.rl.Visible = true;
        }

        public override void initializeScreen() {
            this.captionText = "Trace View";
            this.specificationText = "Type:";
            this.values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>(1, "Graphic"));
            values.Add(new KeyValuePair<int, string>(2, "Text"));
            base.initializeScreen();
            this.rl.Visible = false;
            rl.DataSource.valueChanged += new System.EventHandler<System.EventArgs>((sender, ea) => {
                KeyValuePair<int, string> temp = this.rl.Current;
                if (temp.Key == 1) {
                    descriptionLabel.Text = "Graphic View ENABLED";
                }
                if (this.rl.Current.Key == 2) {
                    descriptionLabel.Text = "Text View ENABLED";
                }
            });

            rl.DataSource.setCurrentKey((int)getSettings().LocateSettings.TraceView);
            this.rl.focusOn();
        }

        public override void finishScreen() {
            Const.TraceView tv = getSettings().LocateSettings.TraceView;
            // The selected key is cast to Const.TraceView, so keys 1 and 2 must match that enum's
            // values for the two views.
            Const.TraceView tempView = (Const.TraceView)this.rl.Current.Key;
            if (tempView != tv) {
                getSettings().LocateSettings.TraceView = tempView;
                getSettings().store();
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
