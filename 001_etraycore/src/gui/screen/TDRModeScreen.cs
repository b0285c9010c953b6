/*
 * Lets the user pick automatic or manual operation for the multishot TDR mode from a two-entry
 * rotating list whose keys are cast to and from Settings.TDRMode. focus preselects the stored mode
 * and updates the description as the selection moves. finishScreen stores the mode only if it
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class TDRModeScreen : DefaultRotatingSelectableValueScreen
    {
        public TDRModeScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.TDRModeScreen, size, etrayScreen)
        {
            captionText = getMessage("TDRModeScreen.Caption");
            specificationText = "";

            // Keys 0 and 1 are labelled automatic and manual, while focus and finishScreen treat
            // them as (int)TDRMode values. The labels therefore match only while Auto is 0 and
            // Manual is 1.
            this.values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>(0, Screen.getMessage("TDRModeScreen.Selection.AutomaticOperation")));
            values.Add(new KeyValuePair<int, string>(1, Screen.getMessage("TDRModeScreen.Selection.ManualOperation")));
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += delegate (object sender, EventArgs ea)
            {
                switch ((Settings.TDRMode)rl.DataSource.getCurrentKey())
                {
                    case Settings.TDRMode.Auto:
                        descriptionLabel.Text = getMessage("TDRModeScreen.Automatic.Description");
                        break;
                    case Settings.TDRMode.Manual:
                        descriptionLabel.Text = getMessage("TDRModeScreen.Manual.Description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }
            };

            // Any stored mode other than Auto preselects Manual.
            if (Settings.TDRMode.Auto == Screen.getSettings().MultishotTdrMode)
            {
                rl.DataSource.setCurrentKey((int)Settings.TDRMode.Auto);
            }
            else
            {
                rl.DataSource.setCurrentKey((int)Settings.TDRMode.Manual);
            }
            rl.focusOn();
        }

        public override void finishScreen()
        {
            Settings.TDRMode stored = getSettings().MultishotTdrMode;
            // The cast needs no lookup because the list keys are the enum's int values.
            Settings.TDRMode current = (Settings.TDRMode)rl.Current.Key;

            if (current != stored)
            {
                getSettings().MultishotTdrMode = current;
                getSettings().store();
            }

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
