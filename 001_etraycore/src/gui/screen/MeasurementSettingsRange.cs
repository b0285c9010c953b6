/*
 * Chooses the default manual TDR range from Const.AvailableManualRangeListInFeet, showing each
 * entry in feet, meters or microseconds depending on the length unit setting. List keys are
 * indexes into that feet list. focus looks up the stored ManualTDRRangeFeet by position, and
 * finishScreen turns the chosen index back into feet before storing it. Meter and time labels are
 * derived from the feet value; the time label divides meters by DefaultRate.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class MeasurementSettingsRange : DefaultLinearSelectableValueScreen {

        public MeasurementSettingsRange(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MeasurementSettingsRange, size, etrayScreen) {
            this.captionText = Screen.getMessage("MeasurementSettings.MeasurementSettingsTDRRange");
            // Only the three listed units set a specification text. Any other unit leaves it
            // unset.
            switch (SettingsSingleton.getInstance().MeasuringUnitLength) {
                case Settings.MeasuringUnit.Feet:
                    this.specificationText = String.Format(Screen.getMessage("General.Range") + " ({0}):", "ft");
                    break;
                case Settings.MeasuringUnit.Meter:
                    this.specificationText = String.Format(Screen.getMessage("General.Range") + " ({0}):", "m");
                    break;
                case Settings.MeasuringUnit.Time:
                    this.specificationText = String.Format(Screen.getMessage("General.Range") + " ({0}):", "uSec");
                    break;
            }
            this.values = new List<KeyValuePair<Int32, String>>();
            for (Int32 i = 0; i < Const.AvailableManualRangeListInFeet.Count; i++) {
                Int32 rangeInFeet = Const.AvailableManualRangeListInFeet[i];
                // Rounded to whole meters before any label uses it, so time labels also start from
                // whole meters.
                Int32 rangeInMeter = Convert.ToInt32(Math.Round(Util.FeetInMeter(Convert.ToDouble(rangeInFeet))));
                if (SettingsSingleton.getInstance().MeasuringUnitLength == Settings.MeasuringUnit.Feet) {
                    // The N1 format adds one decimal even to an integer, e.g. 1000 shows as
                    // 1,000.0 under a culture with comma grouping.
                    this.values.Add(new KeyValuePair<int, String>(i, rangeInFeet.ToString("N1")));
                } else if (SettingsSingleton.getInstance().MeasuringUnitLength == Settings.MeasuringUnit.Meter) {
                    this.values.Add(new KeyValuePair<int, String>(i, rangeInMeter.ToString("N1")));
                } else if (SettingsSingleton.getInstance().MeasuringUnitLength == Settings.MeasuringUnit.Time) {
                    Double rangeInTime = Convert.ToDouble(rangeInMeter);
                    // Convert.ToInt32 rounds half to even, so a quotient of 152.5 gives 152.
                    Int32 value = Convert.ToInt32(rangeInTime / SettingsSingleton.getInstance().DefaultRate);
                    this.values.Add(new KeyValuePair<int, String>(i, value.ToString("N1")));
                }
            }

        }

        public override void focus() {
            Int32 index = Const.AvailableManualRangeListInFeet.IndexOf(Screen.getSettings().ManualTDRRangeFeet);
            this.rl.DataSource.setCurrentKey(index);
            this.rl.focusOn();
        }

        public override string getDescriptionText(KeyValuePair<Int32, String> currentSelected) {
            Settings.MeasuringUnit measuringUnit = SettingsSingleton.getInstance().MeasuringUnitLength;
            String unitName = String.Empty;
            // The text is rebuilt from the data source index, not from the currentSelected pair
            // passed in.
            Int32 currentIndex = this.rl.DataSource.getCurrentKey();
            Int32 currentSelectedRangeInFeet = Const.AvailableManualRangeListInFeet[currentIndex];
            Double valueInMeter = Util.FeetInMeter(Convert.ToDouble(currentSelectedRangeInFeet));
            String stringValue = String.Empty;
            if (measuringUnit == Settings.MeasuringUnit.Feet) {
                stringValue = currentSelectedRangeInFeet.ToString("N1");
                unitName = "ft.";
            } else if (measuringUnit == Settings.MeasuringUnit.Meter) {
                // Unlike the list labels, this converts the unrounded meter value straight through
                // Convert.ToInt32, which rounds half to even.
                Int32 value = Convert.ToInt32(valueInMeter);
                stringValue = value.ToString("N1");
                unitName = "m";
            } else {
                Double valueInTime = valueInMeter / Screen.getSettings().DefaultRate;
                Int32 value = Convert.ToInt32(valueInTime);
                stringValue = value.ToString("N1");
                unitName = "uSec";
            }

            return Screen.getMessage("MeasurementSettings.DefaultManualRange.Description") + " " + stringValue + " " + unitName;
        }

        public override void finishScreen() {
            Int32 actualValue = Screen.getSettings().ManualTDRRangeFeet;
            Int32 newValue = Const.AvailableManualRangeListInFeet[this.rl.DataSource.getCurrentKey()];
            if (newValue != actualValue) {
                Screen.getSettings().ManualTDRRangeFeet = newValue;
                Screen.getSettings().store();
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
