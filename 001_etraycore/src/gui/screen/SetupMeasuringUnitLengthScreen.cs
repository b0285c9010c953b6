/*
 * Lets the user choose the length unit (time, meter or feet) in the shared rotating-value screen.
 * focus shows the stored unit with a matching description, and finishScreen saves the choice only
 * when it changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class SetupMeasuringUnitLengthScreen : DefaultRotatingSelectableValueScreen
    {
        public SetupMeasuringUnitLengthScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SetupMeasuringUnitLength, size, etrayScreen)
        {
            captionText = getMessage("MeasuringUnitSettings.Length.Caption");
            specificationText = getMessage("MeasuringUnitSettings.Length.Length")+":";
            
            // Keys are MeasuringUnit enum values as ints; focus passes the stored unit to
            // setCurrentKey and finishScreen casts the key back.
            values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>((int) Settings.MeasuringUnit.Time, getMessage("MeasuringUnitSettings.Length.Time")));
            values.Add(new KeyValuePair<int, string>((int) Settings.MeasuringUnit.Meter, getMessage("MeasuringUnitSettings.Length.Meter")));
            values.Add(new KeyValuePair<int, string>((int) Settings.MeasuringUnit.Feet, getMessage("MeasuringUnitSettings.Length.Feet")));
        }

        public override void finishScreen()
        {
            Settings.MeasuringUnit oldM = Screen.getSettings().MeasuringUnitLength;
            Settings.MeasuringUnit newM = (Settings.MeasuringUnit)rl.Current.Key;

            // Selecting the stored unit again leaves the settings, DefaultRate and the log
            // untouched.
            if (oldM != newM)
            {
                Screen.getSettings().MeasuringUnitLength = newM;
                if (newM == Settings.MeasuringUnit.Time)
                {
                    // Marks the default rate as unset; SetupMeasuringRateFactorScreen tests for
                    // NaN and then writes a fresh default rate and cable velocity even when the
                    // factor is unchanged.
                    Screen.getSettings().DefaultRate = double.NaN;
                }
                Screen.getSettings().store();
                new GenericLogging().AddTextToLog("Measuring unit set to " + newM.ToString());
            }

            // The screen is left whether or not anything changed.
            leaveScreenEvent(new ScreenEventArgs());
        }

        public override void focus()
        {
            // Subscribed before the current key is set so the description can show the stored unit
            // as well as later rotations; any other key clears the text.
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea) { 
                switch ((Settings.MeasuringUnit) rl.DataSource.getCurrentKey()) {
                    case Settings.MeasuringUnit.Feet:
                        descriptionLabel.Text = getMessage("MeasuringUnitSettings.Length.Feet.Description");
                        break;
                    case Settings.MeasuringUnit.Meter:
                        descriptionLabel.Text = getMessage("MeasuringUnitSettings.Length.Meter.Description");
                        break;
                    case Settings.MeasuringUnit.Time:
                        descriptionLabel.Text = getMessage("MeasuringUnitSettings.Length.Time.Description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }            
            };
            
            rl.DataSource.setCurrentKey((int)Screen.getSettings().MeasuringUnitLength);
            rl.focusOn();
        }
    }
}
