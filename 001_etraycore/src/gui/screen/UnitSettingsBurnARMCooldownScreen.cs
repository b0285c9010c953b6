/*
 * Edits the BurnARM cooldown in minutes with a stepper, not a list. The screen is its own
 * IDataSource. nextValue and prevValue move newBurnARMCooldownMinutes by a fixed increment within
 * the Const bounds, and every step goes through OnValueChanged to refresh the arrow labels and
 * notify subscribers. Unlike the toggle screens, finishScreen writes straight into
 * SettingsSingleton's UnitSettings and calls store, with no pending ChangedUnitSettings step.
 * initializeScreen must run before stepping, because it loads both fields from the stored setting.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsBurnARMCooldownScreen : DefaultSelectableValueScreen, IDataSource
    {
        /// <summary>
        /// Value being edited; it changes only by whole increments.
        /// </summary>
        private int newBurnARMCooldownMinutes;
        /// <summary>
        /// Stored value at initialisation, kept so finishScreen skips the store when nothing
        /// changed.
        /// </summary>
        private int oldBurnARMCooldownMinutes;
        public UnitSettingsBurnARMCooldownScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsBurnARMCooldownScreen, size, etrayScreen)
        {
            captionText = "BurnARM cooldown minutes";
            specificationText = "Minutes";
            descriptionText = "Cooldown minutes before retrying BurnARM";
        }


        public override void focus()
        {       
            rl.focusOn();
        }


        public override void initializeScreen()
        {
            base.initializeScreen();
            // Both fields start equal, so finishScreen sees no change unless the user steps.
            newBurnARMCooldownMinutes = oldBurnARMCooldownMinutes = SettingsSingleton.getInstance().UnitSettings.BurnARMCooldownMinutes;
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                descriptionLabel.Text = "Cooldown minutes before retrying BurnARM: " + rl.Current.Value;
            };


            // Sets the up and down labels for the loaded value and raises valueChanged once before
            // any key press.
            OnValueChanged();
        }


        protected override IDataSource initDataSource()
        {
            return this;
        }


        public override void finishScreen()
        {
            if (newBurnARMCooldownMinutes != oldBurnARMCooldownMinutes)
            {
                SettingsSingleton.getInstance().UnitSettings.BurnARMCooldownMinutes = newBurnARMCooldownMinutes;
                SettingsSingleton.getInstance().store();
            }
            leaveScreenEvent(new ScreenEventArgs());
        }


        public bool hasNext()
        {
            // A step up is allowed only if it stays within the maximum. For example, with an
            // increment of 5 and a maximum of 60, 55 may step to 60, but 60 may not step further.
            return ( (newBurnARMCooldownMinutes + Const.BURNARM_COOLDOWN_INCREMENT_MINUTES) <= Const.MAXIMUM_BURNARM_COOLDOWN_MINUTES );
        }


        public bool hasPrev()
        {
            return ((newBurnARMCooldownMinutes - Const.BURNARM_COOLDOWN_INCREMENT_MINUTES) >= Const.MINIMUM_BURNARM_COOLDOWN_MINUTES);
        }


        public bool containsKey(int key)
        {
            return true;
        }


        public KeyValuePair<int, string> nextValue()
        {
            System.GC.Collect();
            if (hasNext())
            {
                // Stepping at a bound leaves the value as it is, yet OnValueChanged still runs, so
                // the labels and the description are refreshed.
                newBurnARMCooldownMinutes += Const.BURNARM_COOLDOWN_INCREMENT_MINUTES;
            }
            OnValueChanged();
            return currentValue();
        }


        public KeyValuePair<int, string> prevValue()
        {
            System.GC.Collect();
            if (hasPrev())
            {
                newBurnARMCooldownMinutes -= Const.BURNARM_COOLDOWN_INCREMENT_MINUTES;
            }
            OnValueChanged();
            return currentValue();
        }


        public KeyValuePair<int, string> currentValue()
        {
            // The key is the minute count itself, and the display string is the same number
            // without a unit.
            return new KeyValuePair<int, string>(newBurnARMCooldownMinutes, newBurnARMCooldownMinutes.ToString());
        }


        public string getLongestValue()
        {
            // Reports the current value with a "min." suffix, not a fixed widest string.
            return newBurnARMCooldownMinutes.ToString() + "min.";
        }


        public int getCurrentKey()
        {
            return 0;
        }


        public void setCurrentKey(int key)
        {
        }


        public event System.EventHandler<System.EventArgs> valueChanged
        {
            add
            {
                this.valueChangedEvent += value;
            }
            remove
            {
                this.valueChangedEvent -= value;
            }
        }


        private event System.EventHandler<System.EventArgs> valueChangedEvent;
        /// <summary>
        /// Each arrow label is enabled only when a step in that direction would stay inside the
        /// Const bounds.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            getNavigationLabel().EnableDownLabel = hasPrev();
            getNavigationLabel().EnableUpLabel = hasNext();
            if (valueChangedEvent != null)
            {
                this.valueChangedEvent(this, new System.EventArgs());
            }
        }
    }
}
