/*
 * Offers every delay time from Const.Delaytime_Min to Const.Delaytime_Max as a linear list and
 * saves the chosen one to the Delaytime setting. List keys are the raw delay values, so focus can
 * select the stored value directly and finishScreen casts the key back to a byte.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class MeasurementSettingsDelayTime : DefaultLinearSelectableValueScreen {

        public MeasurementSettingsDelayTime(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MeasurementSettingsNVP, size, etrayScreen) {
            this.captionText = Screen.getMessage("MeasurementSettingsDelayTime.Caption");
            this.specificationText = String.Format("{0}:", Screen.getMessage("MeasurementSettingsDelayTime.Identifier"));
            this.values = new List<KeyValuePair<Int32, String>>();
            for (Int32 i = Const.Delaytime_Min; i <= Const.Delaytime_Max; i++) {
                // Each key is also cast to byte for formatting, matching the byte type of the
                // Delaytime setting.
                this.values.Add(new KeyValuePair<Int32, String>(i, Util.Format.formatDelayTime((byte)i)));
            }
        }

        public override void focus() {            
            this.rl.DataSource.setCurrentKey(Screen.getSettings().Delaytime);
            this.rl.focusOn();
        }

        public override string getDescriptionText(KeyValuePair<Int32, String> currentSelected) {
            return String.Format(Screen.getMessage("MeasurementSettingsDelayTime.Description"), currentSelected.Value);
        }

        public override void finishScreen() {
            Byte actualDelayTime = Screen.getSettings().Delaytime;
            Byte newValue = (Byte)this.rl.Current.Key;
            if (newValue != actualDelayTime) {
                Screen.getSettings().Delaytime = newValue;
                Screen.getSettings().store();
                // The KEY_DEALYTIME entry is removed from Memory only after a changed value has
                // been stored.
                Memory.getInstance().remove(Memory.KEY_DEALYTIME);
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
