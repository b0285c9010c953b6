/*
 * Picks the numeric character code used for either the Ohm or the Micro special character; the
 * caller chooses which through a ScreenKeyValueMap entry under KEY_SELECTED_CHARACTER.
 * initializeScreen reads that choice, sets the caption and field label, subscribes to value
 * changes and loads the stored code. The nested CharacterCodeDataSource steps through codes one at
 * a time and shows each as its character. finishScreen writes the code back to the matching
 * SpecialCharacterCodes property only when it changed.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen {

    internal class SelectSpecialCharacterCodeScreen : DefaultSelectableValueScreen {

        /// <summary>
        /// The caller must set this key in the ScreenKeyValueMap passed to initializeScreen. Its
        /// value is cast to SpecialCharacterSettingsScreen.Field.
        /// </summary>
        public static String KEY_SELECTED_CHARACTER = "selected.specialcharacter";
        private SpecialCharacterSettingsScreen.Field specialCharacter;

        public SelectSpecialCharacterCodeScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SelectSpecialCharacterCodeScreen, size, etrayScreen) {
        }

        public override void focus() {
            this.rl.focusOn();
        }

        public override void initializeScreen(ScreenStatePersistenz sea) {
            // The explicit cast requires the persisted state to be a ScreenKeyValueMap; any other
            // type throws InvalidCastException.
            ScreenKeyValueMap ptm = (ScreenKeyValueMap)sea;
            specialCharacter = (SpecialCharacterSettingsScreen.Field)ptm.Value(KEY_SELECTED_CHARACTER);
            this.captionText = Screen.getMessage("SpecialCharacter.Caption");
            // The label is looked up as "SpecialCharacter." plus the field's enum name, e.g.
            // SpecialCharacter.Ohm.
            this.specificationText = Screen.getSettings().Translator.getTranslation(String.Format("SpecialCharacter.{0}", specialCharacter.ToString()));
            base.initializeScreen(sea);
            // Subscribed before the switch below so that its setCurrentKey call fills the
            // description label for the stored code.
            this.rl.DataSource.valueChanged += DataSource_valueChanged;
            // For a field other than Ohm or Micro nothing is loaded, and the source keeps its
            // starting code of 200.
            switch (specialCharacter) {
                case SpecialCharacterSettingsScreen.Field.Ohm:
                    this.rl.DataSource.setCurrentKey(Screen.getSettings().SpecialCharacterCodes.Ohm);
                    break;
                case SpecialCharacterSettingsScreen.Field.Micro:
                    this.rl.DataSource.setCurrentKey(Screen.getSettings().SpecialCharacterCodes.Micro);
                    break;
            }
        }

        void DataSource_valueChanged(object sender, EventArgs e) {
            // The description shows the numeric code, while the list shows the character itself.
            this.descriptionLabel.Text = String.Format(Screen.getMessage("SpecialCharacter.Description"), this.rl.Current.Key);
        }

        protected override IDataSource initDataSource() {
            return new CharacterCodeDataSource();
        }

        public override void finishScreen() {
            // Stays 0 for any field other than Ohm or Micro. In that case neither switch branch
            // below assigns anything, and only store() can run.
            Int32 actualCode = 0;
            switch (specialCharacter) {
                case SpecialCharacterSettingsScreen.Field.Ohm:
                    actualCode = Screen.getSettings().SpecialCharacterCodes.Ohm;
                    break;
                case SpecialCharacterSettingsScreen.Field.Micro:
                    actualCode = Screen.getSettings().SpecialCharacterCodes.Micro;
                    break;
            }
            Int32 selectedCode = this.rl.Current.Key;
            if (actualCode != selectedCode) {
                switch (specialCharacter) {
                    case SpecialCharacterSettingsScreen.Field.Ohm:
                        Screen.getSettings().SpecialCharacterCodes.Ohm = selectedCode;
                        break;
                    case SpecialCharacterSettingsScreen.Field.Micro:
                        Screen.getSettings().SpecialCharacterCodes.Micro = selectedCode;
                        break;
                }
                Screen.getSettings().store();
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }


        public class CharacterCodeDataSource : IDataSource {
            private Int32 code = 200;

            public event EventHandler<EventArgs> valueChanged;

            public bool hasNext() {
                // hasNext and hasPrev bound the range to 0..2000, but nextValue and prevValue step
                // without checking them.
                return this.code < 2000;
            }

            public bool hasPrev() {
                return this.code > 0;
            }

            public KeyValuePair<Int32, String> nextValue() {
                this.code++;
                OnValueChanged();
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> prevValue() {
                this.code--;
                OnValueChanged();
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> currentValue() {
                // Convert.ToChar treats the code as a UTF-16 code unit, e.g. 65 shows as A.
                return new KeyValuePair<Int32, String>(this.code, String.Format("{0}", Convert.ToChar(this.code)));
            }

            public String getLongestValue() {
                return "---";
            }

            public Int32 getCurrentKey() {
                return code;
            }

            public void setCurrentKey(Int32 key) {
                this.code = key;
                OnValueChanged();
            }

            protected virtual void OnValueChanged() {
                EventHandler<EventArgs> changed = valueChanged;
                if (changed != null) {
                    changed(this, new EventArgs());
                }
            }

            public bool containsKey(Int32 key) {
                return true;
            }
        }
    }
}
