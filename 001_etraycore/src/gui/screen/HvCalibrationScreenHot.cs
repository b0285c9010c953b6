/*
 * Adjusts one of three high-voltage offsets live while the hardware runs. The screen key picks the
 * maximum-voltage offset, the 1 kV offset or the metering offset, and the screen acts as its own
 * value source. Each up or down step moves the offset within ±0.9 kV through a
 * CalibrationVoltageSelector, updates the arrows, notifies listeners and calls applyNewSetValue.
 * That call writes a changed offset into the settings without saving and sends the reference
 * voltage to the hardware. Finishing writes the offset again and stores the settings, and a non-Ok
 * safety state leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Media;

namespace etray_core.gui.screen
{
    class HvCalibrationScreenHot : DefaultSelectableValueScreen, IDataSource
    {
        /// <summary>
        /// Offset in kV being edited; the settings hold it in hundredths of a kV.
        /// </summary>
        protected double offsetVoltage;
        protected double maxOffsetVoltage;
        protected double minOffsetVoltage;
        /// <summary>
        /// Reference sent to the hardware: the unit voltage for the max screen and 1.0 for the 1 kV
        /// screen. The metering case does not set it, so it stays 0.
        /// </summary>
        protected double setVoltage;

        private TextLabel tlFullVoltageMon;

        /// <summary>
        /// Moves the offset on each step; it is built with the ±0.9 kV limits and the step values
        /// 0.01 and 0.1.
        /// </summary>
        protected Util.AbstractVoltageSelector _abstractVoltageSelector;

        /// <summary>
        /// Tick count of the last focus or value change.
        /// </summary>
        protected long lastEvent;

        public HvCalibrationScreenHot(Size size, EtrayScreen etrayScreen, ScreenKey screenKey)
            : base(screenKey, size, etrayScreen)
        {
            // The screen key picks which stored offset is edited; any other key leaves
            // offsetVoltage and setVoltage at 0.
            switch (this.ScreenKey)
            {
                case ScreenKey.HvOffsetScreenMaxkV:
                    setVoltage = SettingsSingleton.getInstance().UnitSettings.Voltage;
                    captionText = "Calibration " + SettingsSingleton.getInstance().UnitSettings.Voltage + "kV";
                    // Dividing by 100.0 rather than 100 keeps the fraction, so a stored 25 becomes
                    // 0.25 kV instead of 0.
                    offsetVoltage = (double)(SettingsSingleton.getInstance().HvOffsetMaxkV / 100.0);
                    break;
                case ScreenKey.HvOffsetScreen1kV:
                    setVoltage = 1.0;
                    captionText = "Calibration " + 1 + "kV";
                    offsetVoltage = (double)(SettingsSingleton.getInstance().HvOffset1kV / 100.0);
                    break;
                case ScreenKey.HvOffsetMeteringScreen:
                    captionText = "Offset Metering Calibration " + "kV";
                    offsetVoltage = (double)(SettingsSingleton.getInstance().MeteringOffset / 100.0);
                    break;
            }

            this.specificationText = string.Format(("{0}:"), "Offset");

            this.descriptionText = String.Format("");

            // Offsets are limited to ±0.9 kV; hasNext and hasPrev use the same bounds.
            maxOffsetVoltage = 0.900;
            minOffsetVoltage = -0.900;
            _abstractVoltageSelector = new CalibrationVoltageSelector(maxOffsetVoltage, minOffsetVoltage, 0.01, 0.1);

        }

        /// <summary>
        /// Only passes through to the base, leaving the offsets, set voltage and selector unset.
        /// </summary>
        public HvCalibrationScreenHot(ScreenKey screenKey,
                Size size, EtrayScreen etrayScreen)
                : base(screenKey, size, etrayScreen)
        {
        }


        public override void focus()
        {
            rl.focusOn();

            this.lastEvent = DateTime.Now.Ticks;
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            // The monitor label sits directly above the description label with the same size, and
            // it is added to the form so processCanMessage can write to it.
            tlFullVoltageMon = new TextLabel();
            tlFullVoltageMon.Font = Screen.getSettings().getSmallFont;
            tlFullVoltageMon.Size = descriptionLabel.Size;
            tlFullVoltageMon.Alignment = StringAlignment.Near;
            tlFullVoltageMon.Visible = true;
            tlFullVoltageMon.Location = new Point(0, descriptionLabel.Location.Y - tlFullVoltageMon.Size.Height);
            this.etrayScreen.Controls.Add(tlFullVoltageMon);
            // Runs the change path once on entry, which sets the arrows and already sends the
            // reference voltage for the loaded offset.
            OnValueChanged();
        }

        protected override IDataSource initDataSource()
        {
            // The screen is its own data source, so the base uses the IDataSource members below
            // for stepping and display.
            return this;
        }

        public override void finishScreen()
        {
            // True makes UpdateOffset store the settings after writing the offset.
            bool storeInSettings = true;

            // UpdateOffset captures the measured monitor voltage for the maximum-voltage screen
            // only.
            UpdateOffset(storeInSettings);

            ScreenEventArgs sea = new ScreenEventArgs();
            leaveScreenEvent(sea);
        }


        public bool hasNext()
        {
            // Up is allowed only while one more 0.01 step stays within the limit, so 0.89 allows
            // it and 0.90 does not.
            return this.offsetVoltage + 0.01 <= maxOffsetVoltage;
        }

        public bool hasPrev()
        {
            return this.offsetVoltage - 0.01 >= minOffsetVoltage;
        }

        public bool containsKey(int key)
        {
            // Every key is reported as present, because values are computed rather than taken from
            // a list.
            return true;
        }

        public void applyNewSetValue()
        {
            bool storeInSettings = false;
            // Only a changed offset is written here, and without storing; the reference voltage is
            // sent on every call regardless.
            if (OffsetChanged())
            {
                UpdateOffset(storeInSettings);
            }
            // Util turns the target kV into the byte value that the reference voltage message
            // carries.
            byte hvValue = Util.calculateHVSetVoltage(setVoltage);
            HardwareControllerSingleton.getInstance().Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(hvValue)); 
        }

        public bool OffsetChanged()
        {
            // Compares the settings value for the current screen key with offsetVoltage; keys
            // other than the three leave the result false.
            bool hasOffsetChanged = false;
            if (this.ScreenKey == ScreenKey.HvOffsetScreen1kV)
            {
                if (Screen.getSettings().HvOffset1kV != this.offsetVoltage)
                {
                    hasOffsetChanged = true;
                }

            }
            else if (this.ScreenKey == ScreenKey.HvOffsetScreenMaxkV)
            {
                if (Screen.getSettings().HvOffsetMaxkV != this.offsetVoltage)
                {
                    hasOffsetChanged = true;
                }
            }
            else if (this.ScreenKey == ScreenKey.HvOffsetMeteringScreen)
            {
                if (Screen.getSettings().MeteringOffset != this.offsetVoltage)
                {
                    hasOffsetChanged = true;
                }
            }
            return hasOffsetChanged;
        }

        public void UpdateOffset(bool storeInSettings)
        {
            // Converts back to hundredths of a kV, so 0.25 × 100 gives 25; Convert.ToInt32 rounds
            // to the nearest integer and sends .5 to the even neighbour.
            var conv_pH = Convert.ToInt32((offsetVoltage * 100));
            if (this.ScreenKey == ScreenKey.HvOffsetScreen1kV)
            {
                SettingsSingleton.getInstance().HvOffset1kV = conv_pH;
            }
            else if (this.ScreenKey == ScreenKey.HvOffsetScreenMaxkV)
            {
                SettingsSingleton.getInstance().HvOffsetMaxkV = conv_pH;
                // Takes a snapshot of the hardware's current monitor value together with the
                // offset.
                SettingsSingleton.getInstance().FullVoltageMon = HardwareControllerSingleton.getInstance().HVInfo.UMon;
            }
            else if (screenKey == ScreenKey.HvOffsetMeteringScreen)
            {
                SettingsSingleton.getInstance().MeteringOffset = conv_pH;
            }

            if (storeInSettings)
            {
                Screen.getSettings().store();
            }   
        }

        public KeyValuePair<int, String> nextValue()
        {
            GC.Collect();

            // The selector returns the next offset; OnValueChanged then refreshes the arrows,
            // notifies listeners and pushes the reference voltage before the event time is noted.
            this.offsetVoltage = _abstractVoltageSelector.nextValue(offsetVoltage);

            this.OnValueChanged();

            this.lastEvent = DateTime.Now.Ticks;

            return this.currentValue();

        }

        public KeyValuePair<int, String> prevValue()
        {
            GC.Collect();

            this.offsetVoltage = _abstractVoltageSelector.prevValue(offsetVoltage);

            this.OnValueChanged();

            this.lastEvent = DateTime.Now.Ticks;

            return this.currentValue();
        }

        public KeyValuePair<int, String> currentValue()
        {
            // The key is tenths of a kV truncated toward zero, so 0.25 gives 2 and -0.25 gives -2;
            // the text shows two decimals with the kV suffix.
            return new KeyValuePair<int, string>((int)(this.offsetVoltage * 10), offsetVoltage.ToString("0.00") + Screen.getMessage("Format.kV"));
        }

        public String getLongestValue()
        {
            // Used as the longest text; it is the positive limit "0.90" plus the kV suffix.
            return this.maxOffsetVoltage.ToString("0.00") + Screen.getMessage("Format.kV");
        }
        

        /// <summary>
        /// Key handling does nothing here: the current key is always 0 and setCurrentKey ignores
        /// its argument.
        /// </summary>
        public int getCurrentKey() { return 0; } // not exist.

        public void setCurrentKey(int key) { }

        private event EventHandler<EventArgs> valueChangedEvent;

        /// <summary>
        /// The explicit interface event forwards subscriptions to the private event, so
        /// OnValueChanged can raise it.
        /// </summary>
        event EventHandler<EventArgs> IDataSource.valueChanged
        {
            add { valueChangedEvent += value; }
            remove { valueChangedEvent -= value; }
        }

        /**
         * <summary>Helper method to signal the value in the value list is changed.</summary>
         */
        protected virtual void OnValueChanged()
        {
            // The down arrow follows hasPrev and the up arrow follows hasNext, so the arrows match
            // the bounds after every change.
            getNavigationLabel().EnableDownLabel = hasPrev();
            getNavigationLabel().EnableUpLabel = hasNext();

            if (valueChangedEvent != null)
            {
                valueChangedEvent(this, new EventArgs());
            }
            // Called last, so listeners see the new value before the reference voltage message
            // goes out.
            applyNewSetValue();
        }

        /**
            * <summary>
            *       Get the description text displayed at the bottom of the screen.
            *   </summary>
            * 
            *   <param name="currentSelected">
            *       the currently selected item.
            *   </param>
            * 
            *   <returns>
            *       the description that has to be displayed for the given item.
            *   </returns>
            */
        public override String getDescriptionText(KeyValuePair<int, string> currentSelected)
        {
            // The description shows the live HV info text rather than anything tied to the
            // selected value.
            return HardwareControllerSingleton.getInstance().HVInfo.ToString();
        }

        /**
         * <summary>
         *       For inherited classes of this abstract Screen class it is possible to react
         *       on CAN-Bus messages. The method is called when a message aws read from the
         *       CAN-Bus. But only messages that have not been processed by the
         *       <code>EtryScreen</code> itself.
         *   </summary>
         *   <param name="signal">the signal read from the CAN-Bus.</param>
         */
        public override void processCanMessage(IOBoard.Signal signal)
        {
            if (signal.SignalTyp == Const.Signal.SI_HVINFO)
            {
                // Shows the stored monitor value, which only changes when the max-kV offset is
                // updated or the max-kV screen finishes.
                tlFullVoltageMon.Text = String.Format("FVM:{0:0.000}", Screen.getSettings().FullVoltageMon);
                // Each HV info message refreshes the description with the latest hardware
                // readings.
                descriptionLabel.Text = HardwareControllerSingleton.getInstance().HVInfo.ToString();
            }
            

            if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
            {
                Const.Security securityState = ((IOBoard.SafetyCircit)signal).Safety;

                // Any state other than Ok raises the leave event directly without going through
                // finishScreen, so the settings are not stored on this path.
                if (securityState != Const.Security.Ok)
                {
                    leaveScreenEvent(new ScreenEventArgs());
                }
            }
        }


    }
}
