/*
 * Lets the user choose between default and reversed jog dial direction, stored as the boolean
 * JogdialReverse setting. The two list entries use keys 0 and 1. focus maps the stored flag onto
 * those keys, and finishScreen maps the selected key back, writing settings only when the flag
 * differs.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class JogdialReverseScreen : DefaultRotatingSelectableValueScreen {

        public JogdialReverseScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.JogdialReverseScreen, size, etrayScreen) {
            this.captionText = Screen.getMessage("JogdialReverse.Caption");
            this.specificationText = String.Format("{0}:", Screen.getMessage("JogdialReverse.Identifier"));
            this.values = new List<KeyValuePair<Int32, String>>();
            this.values.Add(new KeyValuePair<Int32, String>(0, Screen.getMessage("JogdialReverse.Default")));
            this.values.Add(new KeyValuePair<Int32, String>(1, Screen.getMessage("JogdialReverse.Reverse")));
        }

        public override void focus() {
            // true selects key 1 (Reverse) and false selects key 0 (Default).
            this.rl.DataSource.setCurrentKey(Screen.getSettings().JogdialReverse ? 1 : 0);
            this.rl.focusOn();
        }

        public override void finishScreen() {
            Boolean actualValue = Screen.getSettings().JogdialReverse;
            Boolean newValue = (this.rl.Current.Key == 1);
            // Skipping store() when nothing changed means a plain exit doesn't rewrite the
            // settings.
            if (newValue != actualValue) {
                Screen.getSettings().JogdialReverse = newValue;
                Screen.getSettings().store();
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
