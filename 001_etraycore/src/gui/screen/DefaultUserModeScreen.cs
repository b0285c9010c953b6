/*
 * Lets the user pick the default user mode from three choices (quick step, expert, last) in a
 * rotating selector and saves the choice to the settings. The constructor fills the key/label
 * list. focus() ties a description label to the current key and preselects the stored mode.
 * finishScreen() writes back a changed value and then leaves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using etray_core.gui;
using etray_core.gui.screen;
using etray_core;


namespace etray_core.gui.screen
{
    class DefaultUserModeScreen : DefaultRotatingSelectableValueScreen
    {
        

        public DefaultUserModeScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.DefaultUserModeScreen, size, etrayScreen)
        {
            captionText = Screen.getMessage("Settings.UserMode");

            // Each entry pairs the integer value of a Settings.DefaultMode member with its
            // translated label. finishScreen() casts the selected key straight back to
            // DefaultMode, so keys must stay valid enum values.
            values = new List<KeyValuePair<int, String>>();

            values.Add(new KeyValuePair<int, string>((int)Settings.DefaultMode.QUICK_MODE, Screen.getMessage("UserMode.QuickStep")));
            values.Add(new KeyValuePair<int, string>((int)Settings.DefaultMode.EXPERT_MODE, Screen.getMessage("UserMode.Expert")));
            values.Add(new KeyValuePair<int, string>((int)Settings.DefaultMode.LAST, Screen.getMessage("UserMode.Last")));
        }

        public override void focus()
        {
            // The description follows the selected key; a key that matches none of the three modes
            // clears the label.
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                switch (this.rl.DataSource.getCurrentKey())
                {
                    case (int)Settings.DefaultMode.QUICK_MODE:
                        {
                            descriptionLabel.Text = Screen.getMessage("UserMode.QuickStep.Description");
                            break;
                        }
                    case (int)Settings.DefaultMode.EXPERT_MODE:
                        {
                            descriptionLabel.Text = Screen.getMessage("UserMode.Expert.Description");
                            break;
                        }
                    case (int)Settings.DefaultMode.LAST:
                        {
                            descriptionLabel.Text = Screen.getMessage("UserMode.Last.Description");
                            break;
                        }
                    default:
                        {
                            descriptionLabel.Text = "";
                            break;
                        }
                }
            };

            // The handler is attached before this call, so a valueChanged raised while
            // preselecting the stored mode already fills the description.
            rl.DataSource.setCurrentKey((int)getSettings().DefaultUserMode);

            rl.focusOn();
        }

        public override void finishScreen()
        {
            Settings.DefaultMode oldValue = getSettings().DefaultUserMode;
            Settings.DefaultMode newValue = (Settings.DefaultMode)rl.Current.Key;

            // The settings are stored and a log line is written only on an actual change; the
            // screen is left in either case.
            if (newValue != oldValue)
            {
                getSettings().DefaultUserMode = newValue;
                getSettings().store();

                new GenericLogging().AddTextToLog("User mode set to " + newValue);
            }


            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
