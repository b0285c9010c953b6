/*
 * Edits either the 1 kV or the maximum-voltage offset as a value between 0 and 0.9 kV, with the
 * screen acting as its own value source. A step is 0.01 kV, or 0.10 kV when
 * Util.lastEventOlderThan finds the last event is not older than 150. Nothing reaches the hardware
 * or the settings while editing. finishScreen rounds the value to hundredths and stores it only
 * when it differs from the saved one, while a non-Ok safety state leaves the screen without
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Media;


namespace etray_core.gui.screen
{
    class HvOffsetScreen : DefaultSelectableValueScreen, IDataSource
    {
        /// <summary>
        /// Offset in kV being edited; the settings keep it in hundredths of a kV.
        /// </summary>
        protected double selectedVoltage;

        /// <summary>
        /// Upper limit in kV; the lower limit is fixed at 0 in hasPrev and prevValue.
        /// </summary>
        protected double maxVoltage;

        private TextLabel tlFullVoltageMon;
        private Timer settlingTimeTimer;

        /// <summary>
        /// Tick count of the last focus or step; nextValue and prevValue use it to pick the step
        /// size.
        /// </summary>
        protected long lastEvent;
        
        public HvOffsetScreen(Size size, EtrayScreen etrayScreen, ScreenKey screeKey)
            : base(screeKey, size, etrayScreen)
        {
            // Any key other than HvOffsetScreen1kV is treated as the maximum-voltage screen, here
            // and in the loading and saving below.
            this.captionText = "Calibration " +
                   (this.ScreenKey == ScreenKey.HvOffsetScreen1kV ? 1 : SettingsSingleton.getInstance().UnitSettings.Voltage)
                    + "kV";

            this.specificationText = String.Format(
                    ("{0}:"), "Offset");

            this.descriptionText = String.Format("");

            maxVoltage = 0.9;


            if (this.ScreenKey == ScreenKey.HvOffsetScreen1kV)
            {
                // Dividing by 100.0 keeps the fraction, so a stored 25 becomes 0.25 kV.
                selectedVoltage = SettingsSingleton.getInstance().HvOffset1kV / 100.0;
            }
            else
            {
                selectedVoltage = SettingsSingleton.getInstance().HvOffsetMaxkV / 100.0;
            }


            settlingTimeTimer = new Timer();
            settlingTimeTimer.Interval = 5000;

        }

        /// <summary>
        /// Only passes through to the base, leaving the voltages at 0 and no timer created.
        /// </summary>
        public HvOffsetScreen(ScreenKey screenKey,
                Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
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

            tlFullVoltageMon = new TextLabel();
            tlFullVoltageMon.Font = Screen.getSettings().getSmallFont;
            tlFullVoltageMon.Size = descriptionLabel.Size;
            tlFullVoltageMon.Alignment = StringAlignment.Near;
            tlFullVoltageMon.Visible = false;
            tlFullVoltageMon.Location = new Point(0, descriptionLabel.Location.Y - tlFullVoltageMon.Size.Height);

            // Sets the arrow states for the loaded offset on entry; on this screen nothing is sent
            // to the hardware.
            OnValueChanged();
        }

        protected override IDataSource initDataSource()
        {
            return this;
        }

        public override void finishScreen()
        {
            // Rounding to the nearest hundredth, so a double such as 0.289999 becomes 29, not 28,
            // and does not drift.
            int newHvOffset = (int)Math.Round(selectedVoltage * 100);

            if (this.ScreenKey == ScreenKey.HvOffsetScreen1kV)
            {
                // The comparison is in hundredths, so the settings are stored only when the
                // rounded value differs; 0.25 against a stored 25 stores nothing.
                if (newHvOffset != SettingsSingleton.getInstance().HvOffset1kV)
                {
                    Screen.getSettings().HvOffset1kV = newHvOffset;
                    Screen.getSettings().store();
                }

            }
            else
            {
                if (newHvOffset != SettingsSingleton.getInstance().HvOffsetMaxkV)
                {
                    Screen.getSettings().HvOffsetMaxkV = newHvOffset;
                    Screen.getSettings().store();
                }
            }

            ScreenEventArgs sea = new ScreenEventArgs();
            leaveScreenEvent(sea);
        }


        public bool hasNext()
        {
            // Up is allowed only while one more 0.01 step stays within 0.9, so 0.89 allows it and
            // 0.90 does not.
            return this.selectedVoltage + 0.01 <= maxVoltage;
        }

        public bool hasPrev()
        {
            return this.selectedVoltage - 0.01 >= 0;
        }

        public bool containsKey(int key)
        {
            return true;
        }

        public KeyValuePair<int, String> nextValue()
        {
            GC.Collect();

            double newVoltage = this.selectedVoltage;

            // A quick repeat gives a 0.10 step and otherwise a 0.01 step; for example, 0.85 with a
            // quick press becomes 0.95 and is clamped to 0.9 below.
            if (!Util.lastEventOlderThan(this.lastEvent, 150L))
            {
                newVoltage += 0.10;
            }
            else
            {
                newVoltage += 0.01;
            }

            if (newVoltage > this.maxVoltage)
            {
                newVoltage = this.maxVoltage;
            }

            this.selectedVoltage = newVoltage;

            this.OnValueChanged();

            this.lastEvent = DateTime.Now.Ticks;

            return this.currentValue();

        }

        public KeyValuePair<int, String> prevValue()
        {
            GC.Collect();

            double newVoltage = this.selectedVoltage;

            if (!Util.lastEventOlderThan(this.lastEvent, 150L))
            {
                newVoltage -= 0.10;
            }
            else
            {
                newVoltage -= 0.01;
            }

            // Clamped at the lower bound, so 0.05 with a 0.10 step gives -0.05, which becomes 0.0.
            if (newVoltage < 0.0)
            {
                newVoltage = 0.0;
            }

            this.selectedVoltage = newVoltage;

            this.OnValueChanged();

            this.lastEvent = DateTime.Now.Ticks;

            return this.currentValue();
        }

        public KeyValuePair<int, String> currentValue()
        {
            // The key is tenths of a kV truncated, so 0.29 gives 2; the text shows two decimals
            // with the kV suffix.
            return new KeyValuePair<int, string>((int)(this.selectedVoltage * 10), this.selectedVoltage.ToString("0.00") + Screen.getMessage("Format.kV"));
        }

        public String getLongestValue()
        {
            return this.maxVoltage.ToString("0.00") + Screen.getMessage("Format.kV");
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
            // Only the arrows and listeners are updated, because this screen has no
            // applyNewSetValue step.
            getNavigationLabel().EnableDownLabel = hasPrev();
            getNavigationLabel().EnableUpLabel = hasNext();

            if (valueChangedEvent != null)
            {
                valueChangedEvent(this, new EventArgs());
            }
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
                descriptionLabel.Text = HardwareControllerSingleton.getInstance().HVInfo.ToString();
            }

            if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
            {
                Const.Security securityState = ((IOBoard.SafetyCircit)signal).Safety;

                if (securityState != Const.Security.Ok)
                {
                    // Leaves without finishScreen, so the edited offset is dropped and the
                    // settings keep their earlier value.
                    leaveScreenEvent(new ScreenEventArgs());
                }
            }
        }
    }
}
