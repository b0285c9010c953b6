/*
 * Three numeric unit settings, each edited by a screen that also serves as its own IDataSource:
 * minimum battery level for HV, minimum HV output for the burn transformer, and the burn ARM
 * timeout. Each value moves up or down between bounds and steps taken from Const. initializeScreen
 * loads the value from SettingsSingleton into an old and a new field, subscribes the description
 * update and calls OnValueChanged once. nextValue and prevValue move the new value one step only
 * while hasNext or hasPrev allows it, then call OnValueChanged, which updates the navigation
 * arrows and raises valueChanged. finishScreen writes to SettingsSingleton and calls store() only
 * when the value differs from the loaded one, bypassing ChangedUnitSettings.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;



namespace etray_core.gui.screen
{
    /// <summary>
    /// Editor for the minimum battery level for HV, a double shown with one decimal and the suffix
    /// "V".
    /// </summary>
    class UnitSettingsHVPSCutoffScreen : DefaultSelectableValueScreen, IDataSource
    {

        /// <summary>
        /// Value being edited; only nextValue and prevValue change it after loading.
        /// </summary>
        double newBattValue;
        /// <summary>
        /// Value as loaded in initializeScreen; finishScreen compares against it to decide whether
        /// to store.
        /// </summary>
        double oldBattValue;

        public UnitSettingsHVPSCutoffScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsHVPSCutoffScreen, size, etrayScreen)
        {
            this.captionText = "HV Min Batt Level";
            this.specificationText = "Battery Level";
            this.descriptionText = "Min. Battery Level for HV";
        }

        /// <inheritdoc/>
        public override void focus()
        {
            this.rl.focusOn();
        }

        public override void initializeScreen()
        {
            // Runs the base setup before rl is used below.
            base.initializeScreen();

            // Both fields start equal, so finishScreen stores nothing unless a step actually moved
            // the value.
            newBattValue = oldBattValue = SettingsSingleton.getInstance().UnitSettings.MinBattLevelForHV;

            // The label shows the formatted current value, for example "Min. Battery Level for
            // HV:11.5V".
            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                this.descriptionLabel.Text = "Min. Battery Level for HV:" + this.rl.Current.Value;
            };
            // Called once by hand so the arrows and listeners reflect the loaded value before any
            // step is taken.
            OnValueChanged();
        }

        protected override IDataSource initDataSource()
        {
            // The screen supplies its own values, so stepping and display go through the
            // IDataSource methods in this class.
            return this;
        }
        #region IDataSource Members

        /// <inheritdoc/>
        public override void finishScreen()
        {
            // store() runs only when the value actually moved, so leaving without a change does
            // not persist anything.
            if (newBattValue != oldBattValue)
            {
                SettingsSingleton.getInstance().UnitSettings.MinBattLevelForHV = newBattValue;
                SettingsSingleton.getInstance().store();
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }

        public bool hasNext() {
            // A step up is offered only if the result would not pass the maximum; at the maximum,
            // hasNext is false.
            return newBattValue + Const.BattLevelIncrementHVPSOff <= Const.BattLevelMaxHVPSOff;
        }

        public bool hasPrev() {
            // A step down is offered only if the result would not fall below the minimum.
            return newBattValue - Const.BattLevelIncrementHVPSOff >= Const.BattLevelMinHVPSOff;
        }

        /// <summary>
        /// Every key is reported as present; the value range is enforced only by hasNext and
        /// hasPrev.
        /// </summary>
        public bool containsKey(int key) {
            return true;
        }

        public KeyValuePair<int, string> nextValue() {
            GC.Collect();
            // At the upper limit the value stays put, but OnValueChanged still runs and the
            // unchanged value is returned.
            if (hasNext())
            {
                // Rounding to one decimal stops repeated fractional steps from building up binary
                // error (such as 11.4999…), which keeps the value, its key and its "0.0" text
                // consistent.
                newBattValue = Math.Round(newBattValue + Const.BattLevelIncrementHVPSOff,1);
            }
            OnValueChanged();
            return this.currentValue();
        }

        public KeyValuePair<int, string> prevValue() {
            GC.Collect();
            if (hasPrev())
            {
                newBattValue = Math.Round(newBattValue - Const.BattLevelIncrementHVPSOff,1);
            }
            OnValueChanged();
            return this.currentValue();
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> currentValue()
        {
            // The key is the value in tenths, truncated: 11.5 gives key 115 and the text "11.5V".
            return new KeyValuePair<int, string>(
                (int)(newBattValue * 10),
                String.Format("{0}{1}", newBattValue.ToString("0.0"), "V")
            );
        }

        /// <inheritdoc/>
        public string getLongestValue()
        {
            return String.Format("{0}{1}", newBattValue.ToString("0.0"), "V");
        }

        /// <inheritdoc/>
        public int getCurrentKey()
        {
            return 0;
        }

        public void setCurrentKey(int key)
        {
        }

        /// <summary>
        /// Backing field for the explicit IDataSource.valueChanged event; handlers added through
        /// the interface are stored here and invoked by OnValueChanged.
        /// </summary>
        private event EventHandler<EventArgs> valueChangedEvent;
        event EventHandler<EventArgs> IDataSource.valueChanged {
            add { valueChangedEvent += value; }
            remove { valueChangedEvent -= value; }
        }

        /// <summary>
        /// The down arrow follows hasPrev and the up arrow hasNext, so at either limit the matching
        /// arrow is disabled before listeners are notified.
        /// </summary>
        protected virtual void OnValueChanged() {
            //Update the navigation label
            getNavigationLabel().EnableDownLabel = this.hasPrev();
            getNavigationLabel().EnableUpLabel = this.hasNext();

            // Skips the raise when no handler is attached, since invoking a null delegate would
            // throw.
            if (valueChangedEvent != null)
                valueChangedEvent(this, new EventArgs());
        }
        #endregion
    }

    /// <summary>
    /// Same stepping scheme for the minimum HV output needed for the burn transformer, in kV with
    /// one decimal.
    /// </summary>
    class UnitSettingsMinBurnXfmrVoltageScreen : DefaultSelectableValueScreen, IDataSource
    {

        double newMinBurnXfmrVoltageKV;
        double oldMinBurnXfmrVoltageKV;

        public UnitSettingsMinBurnXfmrVoltageScreen (System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsMinBurnXfmrVoltageScreen, size, etrayScreen)
        {
            this.captionText = "Min. HVOut for Burn";
            this.specificationText = "Min. HVOut";
            this.descriptionText = "Min. HVOut for Burn Xfmr";
        }

        /// <inheritdoc/>
        public override void focus()
        {
            this.rl.focusOn();
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            // Loaded from SettingsSingleton rather than ChangedUnitSettings, so this edit is
            // independent of any pending unit configuration.
            newMinBurnXfmrVoltageKV = oldMinBurnXfmrVoltageKV = SettingsSingleton.getInstance().UnitSettings.MinBurnXfmrVoltageKV;

            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                this.descriptionLabel.Text = "Min. HVOut for Burn Xfmr:" + this.rl.Current.Value;
            };
            OnValueChanged();
        }

        protected override IDataSource initDataSource()
        {
            return this;
        }
        #region IDataSource Members

        /// <inheritdoc/>
        public override void finishScreen()
        {
            if (newMinBurnXfmrVoltageKV != oldMinBurnXfmrVoltageKV)
            {
                SettingsSingleton.getInstance().UnitSettings.MinBurnXfmrVoltageKV = newMinBurnXfmrVoltageKV;
                SettingsSingleton.getInstance().store();
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }
        /// <inheritdoc/>
        public bool hasNext()
        {
            // Upper-bound check on the kV value, mirroring the battery screen.
            return newMinBurnXfmrVoltageKV + Const.INCREMENT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV <= Const.MAXIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV;
        }

        /// <inheritdoc/>
        public bool hasPrev()
        {
            return newMinBurnXfmrVoltageKV - Const.INCREMENT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV >= Const.MINIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV;
        }

        /// <inheritdoc/>
        public bool containsKey(int key)
        {
            return true;
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> nextValue()
        {
            GC.Collect();
            if (hasNext())
            {
                // Rounded to one decimal for the same reason as the battery step.
                newMinBurnXfmrVoltageKV = Math.Round(newMinBurnXfmrVoltageKV + Const.INCREMENT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV,1);
            }
            OnValueChanged();
            return this.currentValue();
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> prevValue()
        {
            GC.Collect();
            if (hasPrev())
            {
                newMinBurnXfmrVoltageKV = Math.Round(newMinBurnXfmrVoltageKV - Const.INCREMENT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV,1);
            }
            OnValueChanged();
            return this.currentValue();
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> currentValue()
        {
            // The key is tenths of a kV, truncated: 2.5 kV gives key 25 and the text "2.5kV".
            return new KeyValuePair<int, string>(
                (int)(newMinBurnXfmrVoltageKV*10),
                String.Format("{0}{1}", newMinBurnXfmrVoltageKV.ToString("0.0"), "kV")
            );
        }

        /// <inheritdoc/>
        public string getLongestValue()
        {
            return String.Format("{0}{1}", newMinBurnXfmrVoltageKV.ToString("0.0"), "kV");
        }

        /// <inheritdoc/>
        public int getCurrentKey()
        {
            return 0;
        }

        /// <inheritdoc/>
        public void setCurrentKey(int key)
        {
        }

        #region IDataSource Members
        private event EventHandler<EventArgs> valueChangedEvent;
        event EventHandler<EventArgs> IDataSource.valueChanged {
            add { valueChangedEvent += value; }
            remove { valueChangedEvent -= value; }
        }

        protected virtual void OnValueChanged() {
            //Update the navigation label
            getNavigationLabel().EnableDownLabel = this.hasPrev();
            getNavigationLabel().EnableUpLabel = this.hasNext();

            if (valueChangedEvent != null)
                valueChangedEvent(this, new EventArgs());
        }
        #endregion
        #endregion

    }
    /// <summary>
    /// Integer variant for the burn ARM timeout in minutes; integer steps need no rounding, and the
    /// key is the minute count itself.
    /// </summary>
    class UnitSettingsBurnARMTimeoutScreen : DefaultSelectableValueScreen, IDataSource
    {

        int newBurnARMTimeoutMinutes;
        int oldBurnARMTimeoutMinutes;

        public UnitSettingsBurnARMTimeoutScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsBurnARMTimeoutScreen, size, etrayScreen)
        {
            // Caption and description come from message lookups, each with the burn ARM caption
            // inserted into its format string.
            this.captionText = string.Format(Screen.getMessage("UnitSettingsBurnARMTimeoutScreen.BurnARMTimeCaption"), Screen.getMessage("BurnARM.Caption"));
            this.specificationText = "Minutes";
            this.descriptionText = string.Format(Screen.getMessage("UnitSettingsBurnARMTimeoutScreen.BurnARMTimeDescription"), Screen.getMessage("BurnARM.Caption")) + ":";
        }

        /// <inheritdoc/>
        public override void focus()
        {
            this.rl.focusOn();
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            newBurnARMTimeoutMinutes = oldBurnARMTimeoutMinutes = SettingsSingleton.getInstance().UnitSettings.BurnARMTimeoutMinutes;

            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // Same description as set in the constructor, followed by the current value.
                this.descriptionLabel.Text = string.Format(Screen.getMessage("UnitSettingsBurnARMTimeoutScreen.BurnARMTimeDescription"), Screen.getMessage("BurnARM.Caption")) + ":" + this.rl.Current.Value;
            };
            OnValueChanged();
        }
               /// <inheritdoc/>
        protected override IDataSource initDataSource()
        {
            return this;
        }
        #region IDataSource Members

        /// <inheritdoc/>
        public override void finishScreen()
        {
            if (newBurnARMTimeoutMinutes != oldBurnARMTimeoutMinutes)
            {
                SettingsSingleton.getInstance().UnitSettings.BurnARMTimeoutMinutes = newBurnARMTimeoutMinutes;
                SettingsSingleton.getInstance().store();
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }
        /// <inheritdoc/>
        public bool hasNext()
        {
            // A step up is allowed only while the next whole-minute value stays at or below the
            // maximum.
            return newBurnARMTimeoutMinutes + Const.INCREMENT_BURNARM_TIMEOUT_MINUTES <= Const.MAXIMUM_BURNARM_TIMEOUT_MINUTES;
        }

        /// <inheritdoc/>
        public bool hasPrev()
        {
            return newBurnARMTimeoutMinutes - Const.INCREMENT_BURNARM_TIMEOUT_MINUTES >= Const.MINIMUM_BURNARM_TIMEOUT_MINUTES;
        }

        /// <inheritdoc/>
        public bool containsKey(int key)
        {
            return true;
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> nextValue()
        {
            GC.Collect();
            if (hasNext())
            {
                // Plain integer addition; the bound was already checked by hasNext.
                newBurnARMTimeoutMinutes += Const.INCREMENT_BURNARM_TIMEOUT_MINUTES;
            }
            OnValueChanged();
            return this.currentValue();
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> prevValue()
        {
            GC.Collect();
            if (hasPrev())
            {
                newBurnARMTimeoutMinutes -= Const.INCREMENT_BURNARM_TIMEOUT_MINUTES;
            }
            OnValueChanged();
            return this.currentValue();
        }

        /// <inheritdoc/>
        public KeyValuePair<int, string> currentValue()
        {
            // The key equals the minute count: 5 minutes gives key 5 and the text "5".
            return new KeyValuePair<int, string>(
                newBurnARMTimeoutMinutes,
                String.Format("{0}", newBurnARMTimeoutMinutes)
            );
        }

        /// <inheritdoc/>
        public string getLongestValue()
        {
            return String.Format("{0}{1}", newBurnARMTimeoutMinutes, "sec");
        }

        /// <inheritdoc/>
        public int getCurrentKey()
        {
            return 0;
        }

        /// <inheritdoc/>
        public void setCurrentKey(int key)
        {
        }

        #region IDataSource Members
        private event EventHandler<EventArgs> valueChangedEvent;
        event EventHandler<EventArgs> IDataSource.valueChanged {
            add { valueChangedEvent += value; }
            remove { valueChangedEvent -= value; }
        }

        protected virtual void OnValueChanged() {
            //Update the navigation label
            getNavigationLabel().EnableDownLabel = this.hasPrev();
            getNavigationLabel().EnableUpLabel = this.hasNext();

            if (valueChangedEvent != null)
                valueChangedEvent(this, new EventArgs());
        }
        #endregion
        #endregion

    }
}
