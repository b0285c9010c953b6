/*
 * Lets the user switch continuous testing off or on with a two-entry rotating list whose keys, 0
 * and 1, map to the boolean ContinuousTest setting. focus preselects the stored value and keeps a
 * description label in step with the selection. finishScreen writes the choice back and then
 * leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class ContinuousHipotOnOffScreen : DefaultRotatingSelectableValueScreen
    {
        public ContinuousHipotOnOffScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ContinouosHipotOnOffScreen, size, etrayScreen)
        {
            captionText = getMessage("Settings.Continuous");
            specificationText ="";

            // Key 0 stands for false and key 1 for true. focus and finishScreen convert between
            // these keys and the boolean setting in both directions.
            this.values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>(0, Screen.getMessage("General.Disabled")));
            values.Add(new KeyValuePair<int, string>(1, Screen.getMessage("General.Enabled")));
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                switch(rl.DataSource.getCurrentKey())
                {
                    case 0:
                        descriptionLabel.Text = getMessage("Settings.Continuous.Disabled.Description");
                        break;
                    case 1:
                        descriptionLabel.Text = getMessage("Settings.Continuous.Enabled.Description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }
            };

            rl.DataSource.setCurrentKey(Screen.getSettings().ContinuousTest ? 1 : 0);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            bool stored = getSettings().ContinuousTest;
            bool current = rl.Current.Key == 1 ? true : false;

            // Settings are stored only when the choice differs from the saved flag, so leaving
            // without a change writes nothing.
            if (current != stored)
            {
                getSettings().ContinuousTest = current;
                getSettings().store();
            }

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
