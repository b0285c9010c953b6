/*
 * Surge rate selection screen that acts as its own list data source, stepping a whole number of
 * seconds between a minimum thump time and the unit's MaxSurgeRate. initializeScreen(sea) derives
 * the minimum from the voltage chosen earlier and sets the start value. Each step clamps, updates
 * the up and down navigation labels and raises valueChanged. finishScreen() hands the chosen rate
 * on in a new ScreenKeyValueMap under SURGERATE.
 */
using System;
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    class PinpointingSurgeRateScreen : DefaultSelectableValueScreen, IDataSource
    {
        public static readonly string SURGERATE = "surgeRate";
        private int minimumThumpTimeSeconds;
        protected int surgeRate;
        /// <summary>
        /// Time of the latest focus or step, in DateTime ticks.
        /// </summary>
        protected long lastEvent;

        #region event handling

        /// <summary>
        /// Explicit interface event backed by the private valueChangedEvent, which OnValueChanged()
        /// raises; the first handler is assigned directly, and later ones are combined with it.
        /// </summary>
        event EventHandler<EventArgs> IDataSource.valueChanged
        {
            add
            {
                if (this.valueChangedEvent != null)
                {
                    lock (this.valueChangedEvent)
                    {
                        this.valueChangedEvent += value;
                    }
                }
                else
                {
                    this.valueChangedEvent = value;
                }
            }
            remove
            {
                if (this.valueChangedEvent != null)
                {
                    lock (this.valueChangedEvent)
                    {
                        this.valueChangedEvent -= value;
                    }
                }
            }
        }

        private event EventHandler<EventArgs> valueChangedEvent;

        /// <summary>
        /// The navigation arrows follow hasPrev() and hasNext(), so at either limit the matching
        /// arrow is disabled before listeners are told.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            getNavigationLabel().EnableDownLabel = hasPrev();
            getNavigationLabel().EnableUpLabel = hasNext();
            if (valueChangedEvent != null)
                valueChangedEvent(this, new EventArgs());
        }

        #endregion
        public PinpointingSurgeRateScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.PinpointingSurgeRateScreen, size, etrayScreen)
        {
            captionText = getMessage("Pinpointing.SelectVoltage.Caption");
            specificationText = string.Format("{0}:", getMessage("Pinpointing.SelectSurgeRage.Identifier"));
            descriptionText = getMessage("Pinpointing.SelectSurgeRage.Description");
            surgeRate = SettingsSingleton.getInstance().UnitSettings.DefaultSurgeRate;
        }

        /// <summary>
        /// Sets no texts and no starting rate, so surgeRate and the minimum stay 0 until
        /// initializeScreen(sea) runs.
        /// </summary>
        public PinpointingSurgeRateScreen(ScreenKey screenKey, System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        public override void focus()
        {
            rl.focusOn();
            lastEvent = DateTime.Now.Ticks;
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            CaptionLabel.Font = SettingsSingleton.getInstance().getBigFont;
            this.OnValueChanged();
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            ScreenKeyValueMap sm = ((ScreenKeyValueMap)sea);
            double selectedVoltage = Convert.ToDouble(sm.Value("selectedVoltage"));
            minimumThumpTimeSeconds = Util.getMinimumThumpTime(selectedVoltage);
            // A minimum of 0 falls back to the default rate from the unit settings; otherwise the
            // start value is the minimum itself, e.g. a minimum of 5 starts at 5 seconds.
            if (minimumThumpTimeSeconds != 0)
            {
                surgeRate = Convert.ToInt32(minimumThumpTimeSeconds);
            }
            else
            {
                surgeRate = SettingsSingleton.getInstance().UnitSettings.DefaultSurgeRate;
            }
            OnValueChanged();
        }

        protected override IDataSource initDataSource()
        {
            // The screen itself is the data source, so the list's steps call nextValue() and
            // prevValue() below.
            return this;
        }

        public override void finishScreen()
        {

            // Builds a new map rather than updating the one received, so only SURGERATE and the
            // screen key are passed on.
            ScreenKeyValueMap sm = new ScreenKeyValueMap();
            sm.Add(SURGERATE, surgeRate);
            sm.ScreenKey = screenKey;

            ScreenEventArgs sea = new ScreenEventArgs();
            sea.StatePersistenz = sm;
            leaveScreenEvent(sea);
        }

        public bool hasNext() // thiss function should have no side effects
        {
            return surgeRate + 1 <= SettingsSingleton.getInstance().UnitSettings.MaxSurgeRate;
        }

        /// <summary>
        /// Until initializeScreen(sea) sets it, the minimum is 0, so stepping down is allowed to 0.
        /// </summary>
        public bool hasPrev() // thiss function should have no side effects
        {
            return surgeRate - 1 >= minimumThumpTimeSeconds;
        }

        public bool containsKey(int key)
        {
            return true;
        }

        /// <summary>
        /// Steps up by one and clamps to MaxSurgeRate, so a call at the limit leaves the value
        /// unchanged but still raises valueChanged.
        /// </summary>
        public KeyValuePair<int, string> nextValue() // Change state
        {
            GC.Collect();
            surgeRate++;
            if (surgeRate > SettingsSingleton.getInstance().UnitSettings.MaxSurgeRate)
            {
                surgeRate = SettingsSingleton.getInstance().UnitSettings.MaxSurgeRate;
            }
            OnValueChanged();
            lastEvent = DateTime.Now.Ticks;
            return currentValue();
        }

        /// <summary>
        /// Steps down by one and clamps to the minimum thump time, e.g. with a minimum of 5 a rate
        /// of 5 stays 5.
        /// </summary>
        public KeyValuePair<int, string> prevValue() // Change State
        {
            GC.Collect();
            surgeRate--;
            if (surgeRate < minimumThumpTimeSeconds)
            {
                surgeRate = minimumThumpTimeSeconds;
            }
            OnValueChanged();
            lastEvent = DateTime.Now.Ticks;
            return currentValue();
        }

        /// <summary>
        /// The key is the rate in seconds; the text appends the "Format.sec" message.
        /// </summary>
        public KeyValuePair<int, string> currentValue() // owner knows what has to be returned
        {
            return new KeyValuePair<int, string>(surgeRate, string.Format("{0}{1}", surgeRate.ToString(), getMessage("Format.sec")));
        }

        /// <summary>
        /// Built from the current rate, not the maximum.
        /// </summary>
        public string getLongestValue()
        {
            return string.Format("{0}{1}", surgeRate.ToString(), getMessage("Format.sec"));
        }

        public int getCurrentKey()
        {
            return 0;
        }

        public void setCurrentKey(int key)
        {
        }
    }
}
