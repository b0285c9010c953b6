/*
 * Edits the default propagation rate as a velocity in length units per microsecond. The data
 * source holds the rate between Const.V2_Min and Const.V2_Max and keys it as the rate times 1000,
 * with a step width fixed at construction from the length unit. focus loads DefaultRate into the
 * source. finishScreen stores the key divided by 1000 when it differs from the saved rate. Each
 * currentValue call also writes the rate into Memory's CableVelocityValue.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class MeasurementSettingsV2 : DefaultLinearSelectableValueScreen {

        public MeasurementSettingsV2(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MeasurementSettingsV2, size, etrayScreen) {
            this.captionText = Screen.getMessage("MeasurementSettingsV2.Caption");
            this.specificationText = String.Format("{0}:", Screen.getMessage("MeasurementSettingsV2.Identifier"));
            this.values = new List<KeyValuePair<Int32, String>>();

        }

        public override void focus() {
            // The key passed here is ignored; the source reloads DefaultRate itself.
            this.rl.DataSource.setCurrentKey(0);
            this.rl.focusOn();
        }

        public override string getDescriptionText(KeyValuePair<Int32, String> currentSelected) {
            return String.Format(Screen.getMessage("MeasurementSettingsV2.Description"), currentSelected.Value);
        }

        protected override IDataSource initDataSource() {
            return new DataSource();
        }

        public override void finishScreen() {
            Double actualNotRoundedValue = Screen.getSettings().DefaultRate;
            Double newValue = (double)this.rl.Current.Key / 1000;
            if (newValue != actualNotRoundedValue) {
                Screen.getSettings().DefaultRate = newValue;
                Screen.getSettings().store();
                // This Memory entry is removed only when a new rate was stored.
                Memory.getInstance().remove(Memory.KEY_CABLEVELOCITY);
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }

        private class DataSource : IDataSource {

            public event EventHandler<EventArgs> valueChanged;

            private Double value = Const.V2_Min;
            /// <summary>
            /// Any unit other than Feet, including Time, uses the meter step width.
            /// </summary>
            private double stepWidth = (SettingsSingleton.getInstance().MeasuringUnitLength == Settings.MeasuringUnit.Feet) ? Const.V2_StepWitdh_Feet : Const.V2_StepWitdh_Meter;
            private Settings.MeasuringUnit mU = SettingsSingleton.getInstance().MeasuringUnitLength;
            private LengthConverter lC = new LengthConverter();

            public bool hasNext() {                
                return this.value < Const.V2_Max;
            }

            public bool hasPrev() {
                return this.value > Const.V2_Min;
            }

            public KeyValuePair<Int32, String> nextValue() {
                // Overshoot past V2_Max is clamped, so the last step can be shorter than
                // stepWidth.
                this.value += this.stepWidth;
                if (this.value > Const.V2_Max) {
                    this.value = Const.V2_Max;
                }
                this.valueChangedEvent();
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> prevValue() {
                this.value -= this.stepWidth;
                if (this.value < Const.V2_Min) {
                    this.value = Const.V2_Min;
                }
                this.valueChangedEvent();
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> currentValue() {
                Memory.getInstance().CableVelocityValue = this.value;
                // In meter mode only the displayed text goes through RoundToHalfAfterKomma; the
                // key is still built from the unrounded value.
                KeyValuePair<Int32, String> kvp = new KeyValuePair<Int32, String>(
                    (Int32)Math.Round(this.value * 1000),
                    Util.Format.formatCableVelocityInLengthPerMicroSeconds(SettingsSingleton.getInstance().MeasuringUnitLength == Settings.MeasuringUnit.Meter ? Util.Round.RoundToHalfAfterKomma(value) : value, SettingsSingleton.getInstance().MeasuringUnitLength));
                return kvp;
            }

            public String getLongestValue() {
                // Formats the maximum rate in the current unit as the widest label.
                return Util.Format.formatCableVelocityInLengthPerMicroSeconds(Const.V2_Max, SettingsSingleton.getInstance().MeasuringUnitLength);
            }

            public Int32 getCurrentKey() {
                // Truncates value*1000 rather than rounding it.
                return (Int32)(this.value * 1000);
            }

            public void setCurrentKey(Int32 key) {
                this.value = SettingsSingleton.getInstance().DefaultRate;
                // A NaN or out-of-range stored rate falls back to the range midpoint rounded to
                // one decimal, e.g. a min of 0.1 and a max of 0.3 would give 0.2.
                if(Double.IsNaN(this.value) || this.value < Const.V2_Min || this.value > Const.V2_Max){
                    this.value = Math.Round(Const.V2_Min + ((Const.V2_Max - Const.V2_Min) / 2.0), 1);
                }
                this.valueChangedEvent();
            }

            protected void valueChangedEvent() {
                EventHandler<EventArgs> handler = valueChanged;
                if (handler != null) {
                    EventArgs a = new EventArgs();
                    handler(this, a);
                }
            }

            public bool containsKey(Int32 key) {
                return true;
            }
        }
    }
}
