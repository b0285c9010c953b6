/*
 * Edits how many seconds the HVPS VRef is ignored, with a stepper rather than a list. The screen
 * is its own IDataSource. nextValue and prevValue change newVrefIgnoreDuration by
 * Const.VRefIgnoreSeconds_Increment, kept between the Const minimum and maximum, and
 * OnValueChanged then refreshes the arrow labels and notifies subscribers. finishScreen saves a
 * changed value directly into SettingsSingleton's UnitSettings and calls store, bypassing
 * ChangedUnitSettings. initializeScreen loads the starting value before any stepping.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsVrefIgnoreScreen : DefaultSelectableValueScreen, IDataSource
    {
        /// <summary>
        /// Stored seconds at initialisation. A store happens only if the edited value differs from
        /// it.
        /// </summary>
        private int oldVrefIgnoreDuration;
        /// <summary>
        /// Seconds being edited, always moved by whole increments.
        /// </summary>
        private int newVrefIgnoreDuration;

        public UnitSettingsVrefIgnoreScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsHVPSCutoffScreen, size, etrayScreen)
        {
            captionText = "HVPS VRef ignore period";
            specificationText = "Ignore period";
            descriptionText = "Ignore Vref for x seconcds";
        }


        public override void focus()
        {
            rl.focusOn();
        }


        public override void initializeScreen()
        {
            base.initializeScreen();
            // Both fields begin equal, so leaving without stepping stores nothing.
            newVrefIgnoreDuration = oldVrefIgnoreDuration = SettingsSingleton.getInstance().UnitSettings.VRefStartIgnoreSeconds;
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                descriptionLabel.Text = "Ignore Vref for:" + rl.Current.Value + " seconds";
            };
            // Sets the arrow labels for the loaded value and raises valueChanged once up front.
            OnValueChanged();
        }


        protected override IDataSource initDataSource()
        {
            return this;
        }


        public override void finishScreen()
        {
            if (newVrefIgnoreDuration != oldVrefIgnoreDuration)
            {
                SettingsSingleton.getInstance().UnitSettings.VRefStartIgnoreSeconds = newVrefIgnoreDuration;
                SettingsSingleton.getInstance().store();
            }
            leaveScreenEvent(new ScreenEventArgs());
        }


        public bool hasNext()
        {
            // A step up is allowed only while the result stays within the maximum. For example,
            // with an increment of 1 and a maximum of 10, 9 can rise to 10 but 10 cannot.
            return ((newVrefIgnoreDuration + Const.VRefIgnoreSeconds_Increment) <= Const.VRefIgnoreSeconds_Max);
        }


        public bool hasPrev()
        {
            // Mirrors hasNext for the lower bound, so the value never steps below the minimum.
            return ((newVrefIgnoreDuration - Const.VRefIgnoreSeconds_Increment) >= Const.VRefIgnoreSeconds_Min);
        }


        public bool containsKey(int key)
        {
            return true;
        }


        public KeyValuePair<int, string> nextValue()
        {
            System.GC.Collect();
            // At a bound the value is left as it is, but OnValueChanged still runs and the display
            // is refreshed.
            if (hasNext())
            {
                newVrefIgnoreDuration += Const.VRefIgnoreSeconds_Increment;
            }
            OnValueChanged();
            return currentValue();
        }


        public KeyValuePair<int, string> prevValue()
        {
            System.GC.Collect();
            if (hasPrev())
            {
                newVrefIgnoreDuration -= Const.VRefIgnoreSeconds_Increment;
            }
            OnValueChanged();
            return currentValue();
        }


        public KeyValuePair<int, string> currentValue()
        {
            // The key is the number of seconds, and the label adds "sec." to it.
            return new KeyValuePair<int, string>(newVrefIgnoreDuration, newVrefIgnoreDuration.ToString() + "sec.");
        }


        public string getLongestValue()
        {
            return newVrefIgnoreDuration.ToString() + "sec.";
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
        /// bounds. Then every valueChanged subscriber runs.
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
