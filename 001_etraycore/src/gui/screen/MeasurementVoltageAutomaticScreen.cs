/*
 * Toggles whether the measurement voltage is applied automatically, shown as a disabled/enabled
 * rotating selector whose description explains manual versus automatic mode. The boolean setting
 * maps to key 0 (false) and key 1 (true). focus() preselects from it, and finishScreen() turns the
 * selected key back into a boolean, storing the settings only when it differs.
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
    class MeasurementVoltageAutomaticScreen : DefaultRotatingSelectableValueScreen
    {
        

        public MeasurementVoltageAutomaticScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.MeasurementVoltageAutomaticScreen, size, etrayScreen)
        {
            captionText = Screen.getMessage("MeasurementVoltage.Caption");
            specificationText = Screen.getMessage("MeasurementVoltage.Identifier") + ":";
            values = new List<KeyValuePair<int, String>>();

            // Key 0 stands for false and key 1 for true; finishScreen() treats any key other than
            // 1 as false.
            values.Add(new KeyValuePair<int, string>(0, Screen.getMessage("General.Disabled")));
            values.Add(new KeyValuePair<int, string>(1, Screen.getMessage("General.Enabled")));
        }

        public override void focus()
        {
            // Key 0 shows the manual text and key 1 the automatic text; any other key clears the
            // label.
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                switch (this.rl.DataSource.getCurrentKey())
                {
                    case 0:
                        {
                            descriptionLabel.Text = Screen.getMessage("MeasurementVoltage.Manual.Description");
                            break;
                        }
                    case 1:
                        {
                            descriptionLabel.Text = Screen.getMessage("MeasurementVoltage.Automatic.Description");
                            break;
                        }
                    default:
                        {
                            descriptionLabel.Text = "";
                            break;
                        }
                }
            };

            rl.DataSource.setCurrentKey(getSettings().MeasurementVoltageAutomatic ? 1 : 0);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            bool oldValue = getSettings().MeasurementVoltageAutomatic;
            // For example, key 0 gives false; if the setting was true it is saved, otherwise
            // nothing is written.
            bool newValue = rl.Current.Key == 1;

            if (newValue != oldValue)
            {
                getSettings().MeasurementVoltageAutomatic = newValue;
                getSettings().store();
            }

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
