/*
 * Edits the default propagation rate as a percentage. The data source holds the rate as a fraction
 * between Const.NVP_Min and Const.NVP_Max and keys it as that fraction times 1000. Quick turns
 * move in large steps and slower turns in small ones, timed against the shared static lastEvent.
 * focus resets the timer and loads DefaultRate, and finishScreen divides the key by 1000 and
 * stores the result only when it differs. Each currentValue call also writes the rate into
 * Memory's CableVelocityValue.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class MeasurementSettingsNVP : DefaultLinearSelectableValueScreen {

        /// <summary>
        /// Static so the nested DataSource, which holds no reference to the screen, can read and
        /// update it. It stores DateTime ticks.
        /// </summary>
        protected static long lastEvent = 0;

        public MeasurementSettingsNVP(System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.MeasurementSettingsNVP, size, etrayScreen) {
            this.captionText = Screen.getMessage("MeasurementSettingsNVP.Caption");
            this.specificationText = String.Format("{0}:", Screen.getMessage("MeasurementSettingsNVP.Identifier"));
            this.values = new List<KeyValuePair<Int32, String>>();

        }

        public override void focus() {
            // Starting the timer here means the first step after focus is timed from the moment of
            // focus.
            lastEvent = DateTime.Now.Ticks;
            // This data source ignores the key argument and reads DefaultRate itself.
            this.rl.DataSource.setCurrentKey(0);
            this.rl.focusOn();
        }

        public override string getDescriptionText(KeyValuePair<Int32, String> currentSelected) {
            return String.Format(Screen.getMessage("MeasurementSettingsNVP.Description"), currentSelected.Value);
        }

        protected override IDataSource initDataSource() {
            return new DataSource();
        }

        public override void initializeScreen() {
            base.initializeScreen();
            // Sized for the widest pattern, a three-digit percentage with one decimal.
            this.rl.Size = this.rl.GetPreferedSize("###.#%");
        }

        public override void finishScreen() {
            Double actualNotRoundedValue = Screen.getSettings().DefaultRate;
            // For example, key 655 becomes 0.655. The exact double compare means any difference,
            // however small, triggers a store.
            Double newValue = (double)this.rl.Current.Key / 1000;
            if (newValue != actualNotRoundedValue) {
                Screen.getSettings().DefaultRate = newValue;
                Screen.getSettings().store();
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }

        private class DataSource : IDataSource {

            public event EventHandler<EventArgs> valueChanged;

            private Double value = Const.NVP_Min;
            private double stepWidth = Const.NVP_StepWidth;
            private Settings.MeasuringUnit mU = SettingsSingleton.getInstance().MeasuringUnitLength;
            private LengthConverter lC = new LengthConverter();

            public bool hasNext() {                
                return this.value < Const.NVP_Max;
            }

            public bool hasPrev() {
                return this.value > Const.NVP_Min;
            }

            public KeyValuePair<Int32, String> nextValue() {
                // If the last step fell within the 150 threshold checked by
                // Util.lastEventOlderThan, the large NVP_StepWidth is used; otherwise
                // NVP_SmallStepWidth is used. Any overshoot is clamped to NVP_Max below.
                if (!Util.lastEventOlderThan(lastEvent, 150)) {
                    this.value += Const.NVP_StepWidth;
                } else {
                    this.value+=Const.NVP_SmallStepWidth;
                }
                if (this.value > Const.NVP_Max) {
                    this.value = Const.NVP_Max;
                }
                this.valueChangedEvent();
                // Updated after the step so the next call is timed from this one.
                lastEvent = DateTime.Now.Ticks;
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> prevValue() {
                if (!Util.lastEventOlderThan(lastEvent, 150)) {
                    this.value -= Const.NVP_StepWidth;
                } else {
                    this.value -= Const.NVP_SmallStepWidth;
                }
                if (this.value < Const.NVP_Min) {
                    this.value = Const.NVP_Min;
                }
                this.valueChangedEvent();
                lastEvent = DateTime.Now.Ticks;
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> currentValue() {
                Memory.getInstance().CableVelocityValue = this.value;
                // The key is value*1000 rounded, e.g. 0.46099999 gives 461. P1 formats 0.655 as a
                // one-decimal percentage, about 65.5 %.
                KeyValuePair<Int32, String> kvp = new KeyValuePair<Int32, String>((Int32)Math.Round(this.value*1000), this.value.ToString("P1"));

                return kvp;
            }

            public String getLongestValue() {
                return "000.0%";
            }

            public Int32 getCurrentKey() {
                // Truncates rather than rounds, e.g. a value of 0.5 gives 500.
                return (Int32)(this.value * 1000);
            }

            private void roundValue() {
                this.value = Math.Round(this.value, 2);
                this.value -= ((this.value * 100.0) % 5.0) / 100;
            }

            public void setCurrentKey(Int32 key) {
                this.value = SettingsSingleton.getInstance().DefaultRate;
                // A NaN or out-of-range stored rate falls back to 0.5, which shows as 50.0 %.
                if(Double.IsNaN(this.value) || this.value < Const.NVP_Min || this.value > Const.NVP_Max){
                    this.value = 0.5d;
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
