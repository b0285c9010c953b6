/*
 * Offers the two rate factors, V2 and NVP, in the shared rotating-value screen. focus shows the
 * stored factor with its description, and finishScreen saves the choice and reseeds the default
 * rate and the cable velocity from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class SetupMeasuringRateFactorScreen : DefaultRotatingSelectableValueScreen
    {
        public SetupMeasuringRateFactorScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SetupMeasuringRateFactor, size, etrayScreen)
        {
            captionText = getMessage("MeasuringUnitSettings.Rate.Caption");
            specificationText = getMessage("MeasuringUnitSettings.Rate.Label") + ":";
            
            // Keys are RateFactor enum values as ints; finishScreen casts rl.Current.Key back to
            // RateFactor.
            values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>((int) Settings.RateFactor.V2, getMessage("MeasuringUnitSettings.Rate.V2")));
            values.Add(new KeyValuePair<int, string>((int) Settings.RateFactor.NVP, getMessage("MeasuringUnitSettings.Rate.NVP")));            
        }

        public override void focus()
        {
            // Subscribed before setCurrentKey so the description can follow the initial selection
            // as well as later rotations; any other key clears the text.
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea) {
                switch ((Settings.RateFactor) rl.DataSource.getCurrentKey()) {
                    case Settings.RateFactor.NVP:
                        descriptionLabel.Text = getMessage("MeasuringUnitSettings.Rate.NVP.Description");
                        break;
                    case Settings.RateFactor.V2:
                        descriptionLabel.Text = getMessage("MeasuringUnitSettings.Rate.V2.Description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }            
            };
            
            rl.DataSource.setCurrentKey((int)Screen.getSettings().RateUnit);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            Settings.RateFactor oldR = Screen.getSettings().RateUnit;
            Settings.RateFactor newR = (Settings.RateFactor) rl.Current.Key;

            // This branch also runs when DefaultRate is NaN, which SetupMeasuringUnitLengthScreen
            // sets when Time is chosen, so the rate is reseeded even when the factor is unchanged.
            if (oldR != newR || Double.IsNaN(Screen.getSettings().DefaultRate))
            {
                Screen.getSettings().RateUnit = newR;
                // Picks Const.V2_Default for V2 and Const.NVP_Default otherwise; the same value is
                // then copied into Memory's CableVelocityValue.
                Screen.getSettings().DefaultRate = (int)newR == (int)Settings.RateFactor.V2 ? Const.V2_Default : Const.NVP_Default;
                Memory.getInstance().CableVelocityValue = Screen.getSettings().DefaultRate;

                Screen.getSettings().store();
                new GenericLogging().AddTextToLog("Conversion factor set to " + newR.ToString());
            }

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
