/*
 * Edits the sheath voltage limit as a continuous value in steps of 1, and serves as the data
 * source for its own selection list instead of a fixed value table. The working value starts at
 * the stored SheathVoltage. nextValue and prevValue move it within the unit's minimum and maximum
 * sheath voltage limits. Each move refreshes the navigation arrows and raises valueChanged.
 * finishScreen persists the value only if it differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class SheathVoltageLimitScreen : DefaultSelectableValueScreen, IDataSource
    {
        /// <summary>
        /// Working value in the same units as SheathVoltage. Only the constructor, nextValue and
        /// prevValue assign it.
        /// </summary>
        protected double _selectedVoltage;
        protected long lastEvent;
        

        public SheathVoltageLimitScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SheathVoltageLimitScreen, size, etrayScreen)
        {
            captionText = getMessage("Settings.SheathVoltageLimit");
            specificationText = String.Format("{0}:", Screen.getMessage("SheathVoltageLimit.Identifier"));
            Settings settings = Screen.getSettings();

            _selectedVoltage = settings.SheathVoltage;
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            // Called once after the base setup so the arrows match the starting value before any
            // step is taken.
            OnValueChanged();
        }

        public override void focus()
        {
            rl.focusOn();
        }

        protected override IDataSource initDataSource()
        {
            return this;
        }

        public override void finishScreen()
        {
            double tmp = this._selectedVoltage;

            if (tmp != SettingsSingleton.getInstance().SheathVoltage)
            {
                Screen.getSettings().SheathVoltage = tmp;
                Screen.getSettings().store();
            }

            leaveScreenEvent(new ScreenEventArgs());
        }

        public bool hasNext()
        {
            // Up is available while one more full step stays within the maximum. For example, with
            // max 5 a value of 4 gives true and 4.5 gives false, even though nextValue would clamp
            // 4.5 to 5.
            return _selectedVoltage + 1 <= Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage();
        }

        public bool hasPrev()
        {
            // Down is available if a full step stays at or above the minimum, or if the value is
            // less than one step above it. With min 0, a value of 2 passes the first test and 0.5
            // passes the second; prevValue then clamps 0.5 to 0.
            double newSelectedVoltage = this._selectedVoltage - 1;
            double min = Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMinSheathVoltage();
            bool res = newSelectedVoltage >= min ;
            bool res2 = (this._selectedVoltage - min) < 1;
            if (res) 
                return true;
            
            return res2;
        }

        public bool containsKey(int key)
        {
            return true;
        }

        public KeyValuePair<int, string> nextValue()
        {
            System.GC.Collect();

            // Values below 1 are reset to 0 before the step, so 0.3 becomes 1 rather than 1.3. The
            // result is then clamped to the maximum.
            double newSelectedVoltage = this._selectedVoltage;
            if (newSelectedVoltage < 1.0)
                newSelectedVoltage = 0;
            newSelectedVoltage += 1;

            if (newSelectedVoltage > Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage())
            {
                newSelectedVoltage = Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage();
            }

            this._selectedVoltage = newSelectedVoltage;

            OnValueChanged();
            lastEvent = DateTime.Now.Ticks;
            return this.currentValue();
        }

        public KeyValuePair<int, string> prevValue()
        {
            System.GC.Collect();

            double newSelectedVoltage = this._selectedVoltage;
            // Steps down by 1 and clamps to the minimum. With min 0, a value of 0.5 becomes 0.
            newSelectedVoltage -= 1;

            if (newSelectedVoltage < Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMinSheathVoltage())
            {
                newSelectedVoltage = Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMinSheathVoltage();
            }

            this._selectedVoltage = newSelectedVoltage;

            OnValueChanged();
            lastEvent = DateTime.Now.Ticks;
            return this.currentValue();
        }

        public KeyValuePair<int, string> currentValue()
        {
            // The key is the voltage times ten truncated to int, so 2.5 gives 25. The text is the
            // plain ToString of the value followed by the unit message.
            return new KeyValuePair<int, string>((int)(_selectedVoltage*10), String.Format("{0}{1}", _selectedVoltage.ToString(), Screen.getMessage("Format.kV")));
        }

        /// <summary>
        /// Returns whichever of the max and min limit strings is longer, preferring max on a tie,
        /// followed by the unit text. For example, max 10 and min 0 give "10" plus the unit.
        /// </summary>
        public string getLongestValue()
        {
            string maxString, minString, sizeString;
            double tmp = Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage();
             
            maxString = tmp.ToString();

            minString = Screen.getSettings().UnitSettings.getSheathVoltageLimits().getMinSheathVoltage().ToString();
            sizeString = String.Empty;

            if (maxString.Length > minString.Length)
            {
                sizeString = maxString;
            }
            else if (minString.Length > maxString.Length)
            {
                sizeString = minString;
            }
            else // gleich lang, das ist relevant, wenn kein Prefix.
            {
                sizeString = maxString; // maximaler Wert
            }

            return String.Format("{0}{1}", sizeString, Screen.getMessage("Format.kV"));
        }

        public int getCurrentKey()
        {
            return 0;
        }

        public void setCurrentKey(int key)
        {

        }

        
        #region "EventHandling"
        event EventHandler<EventArgs> IDataSource.valueChanged
        {
            add { this.valueChangedEvent += value; }
            remove { this.valueChangedEvent -= value; }
        }

        private event EventHandler<EventArgs> valueChangedEvent;

        protected virtual void OnValueChanged()
        {
            // The arrows are refreshed on every value change before listeners run: down follows
            // hasPrev and up follows hasNext.
            getNavigationLabel().EnableDownLabel = hasPrev();
            getNavigationLabel().EnableUpLabel = hasNext();

            if (valueChangedEvent != null)
                valueChangedEvent(this, new EventArgs());
        }
        #endregion "EventHandling"
    }
}
