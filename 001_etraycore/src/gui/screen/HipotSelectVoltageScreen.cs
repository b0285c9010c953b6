/*
 * A screen where the user steps a voltage up and down, and which serves as its own IDataSource for
 * that value. selectedVoltage starts at the maximum, or at the manual measurement voltage when
 * automatic voltage is off. Steps go through an AbstractVoltageSelector built for maxVoltage, and
 * every change runs OnValueChanged to refresh the discharge energy label, the navigation arrows
 * and listeners. finishScreen rounds the value and stores it in a ScreenKeyValueMap, which
 * initializeScreen(sea) reads back when the screen is shown again. focus may send a CAN switch
 * command to the hardware, depending on unit settings.
 */
using System;
using System.Collections.Generic;
using static etray_core.Const;
using System.Drawing;
using static etray_core.Util;
using System.Linq.Expressions;
using UnitSettings = etray_core.Settings.UnitConfig;

namespace etray_core.gui.screen
{
    public class HipotSelectVoltageScreen : DefaultSelectableValueScreen, IDataSource
    {
		public static readonly String SELECTEDVOLTAGE = "selectedVoltage";

		protected double selectedVoltage;

		protected double maxVoltage;

		protected HardwareController hw;
		
		protected DischargeEnergy dischargeEnergy;

        protected AbstractVoltageSelector _abstractVoltageSelector;

		/// <summary>
		/// Time stamp, in ticks, of the last user activity; SelectVoltageScreenWithHVSupport.update
		/// checks it for its timeout.
		/// </summary>
		protected long lastEvent;

        #region Konstruktoren

		public HipotSelectVoltageScreen(Size size, EtrayScreen etrayScreen)
			: base(ScreenKey.HipotSelectVoltageScreen, size, etrayScreen)
		{
			// Screencontent
			this.captionText = getMessage("Hipot.SelectVoltage.Caption");
			this.specificationText = String.Format("{0}:", getMessage("Hipot.SelectVoltage.Identifier"));
			this.descriptionText = getMessage("Hipot.SelectVoltage.Description");

			// Selectable Value
			this.maxVoltage = this.getMaxVoltage();
			this.selectedVoltage = this.maxVoltage;
            if (!SettingsSingleton.getInstance().MeasurementVoltageAutomatic)
            { // manual measurement voltage
                this.selectedVoltage = Unit.MeasurementVoltageManual();
            }

            this._abstractVoltageSelector = VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
		}

		public HipotSelectVoltageScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
		{
            this._abstractVoltageSelector = VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
		}
		#endregion

		#region Help
		/// <summary>
		/// Gibt die maximale Spannung aus um einen Fehler zu erkennen.
		/// </summary>
		/// <returns>Max. Spannung des Fehlers</returns>
		public virtual double getMaxVoltage()
		{
			return Hipot.MaxVoltage;
		}

		/// <summary>
		/// Each call adds a new DischargeEnergy control to the screen, 110 px left of the display's
		/// right edge at y 396, preset to the current voltage.
		/// </summary>
		protected void enableEngeryLabel()
		{
			this.dischargeEnergy = new DischargeEnergy();

			this.dischargeEnergy.Location = new Point(SettingsSingleton.getInstance().DisplaySize.Width - 110, 396);
			this.etrayScreen.Controls.Add(this.dischargeEnergy);
			this.dischargeEnergy.BringToFront();
			this.dischargeEnergy.Visible = true;

			this.dischargeEnergy.Voltage = this.selectedVoltage;
		}
		#endregion

		#region Metoden

		public override void update()
		{
		}


		public override void focus()
		{
			// The first constructor does not set hw, so it is fetched here on first focus.
			if(hw == null) hw = HardwareControllerSingleton.getInstance();

			rl.focusOn();

			// Focusing counts as activity and restarts the idle time.
			this.lastEvent = DateTime.Now.Ticks;

			// A unit with a cap bypass switch only gets the cap bypass command. The serial switch
			// is tried only otherwise, for units with a serial/parallel switch or a SmartThump5.
			if (getSettings().UnitSettings.HasCapBypassSwitch) {
				if (HW.flagsNotSet(65536))
				{
					if (HW.isReadyForCommand() || HW.isReadyForNominal())
					{
						hw.Connector.sendMessage(new CanMessage(CAN_CMD.CM_SwitchToCapBypass));
					}
				}
			}
			else if (getSettings().UnitSettings.HasSwitchSerialParallel || UnitDecoder.isSmartThump5())
			{
				if (HW.flagsNotSet(32))
				{
					if (HW.isReadyForCommand() || HW.isReadyForNominal())
					{
						hw.Connector.sendMessage(new CanMessage(CAN_CMD.CM_SwitchToSerial));
					}
				}
			}
		}

		#endregion

		#region Abstract

		public override void initializeScreen()
		{
			base.initializeScreen();
			this.OnValueChanged();
		}

		public override void initializeScreen(ScreenStatePersistenz sea)
		{
			base.initializeScreen(sea);

			UnitSettings setting = getSettings().UnitSettings;
            // Status wiederherstellen

            if (!UnitDecoder.isMThump5_SingleStage())
            {
                ScreenKeyValueMap keyValueMap = (ScreenKeyValueMap)sea;
                // Without saved state the voltage falls back to the configured
                // UnitSettings.Voltage.
                if (keyValueMap == null || !keyValueMap.ContainsKey(SELECTEDVOLTAGE))
                {
                    this.selectedVoltage = (double)getSettings().UnitSettings.Voltage;
                }
                else
                {
                    this.selectedVoltage = (double)keyValueMap.Value(SELECTEDVOLTAGE);
                }

            }
			this.OnValueChanged();
		}

		protected override IDataSource initDataSource()
		{

            return this;
		}

		public override void finishScreen()
		{
			ScreenKeyValueMap sea = new ScreenKeyValueMap();
			// Rounding makes the stored value equal to the one decimal that currentValue shows.
			this.selectedVoltage = Math.Round(this.selectedVoltage, 1);
			sea.Add(SELECTEDVOLTAGE, this.selectedVoltage);
			sea.ScreenKey = this.screenKey;
			ScreenEventArgs eventArgs = new ScreenEventArgs();
			eventArgs.StatePersistenz = sea;
			this.leaveScreenEvent(eventArgs);
		}

		#endregion

		#region IDataSource

        public bool hasNext()
        {
            // Up is allowed while one more 0.1 step stays within maxVoltage; the actual step is up
            // to the voltage selector.
            return selectedVoltage + 0.1 <= maxVoltage;
        }

        public virtual bool hasPrev()
        {
            // Down is allowed while selectedVoltage is at least 0.2, so a 0.1 step never goes
            // below 0.1.
            return selectedVoltage - 0.1 >= 0.1;
        }

		/// <summary>
		/// This source uses no keys and keeps all its state in selectedVoltage, so containsKey,
		/// getCurrentKey and setCurrentKey are fixed or empty.
		/// </summary>
		public bool containsKey(int key)
		{
			return true;
		}

		public KeyValuePair<int, String> nextValue()
		{
			System.GC.Collect();
            selectedVoltage = _abstractVoltageSelector.nextValue(selectedVoltage);
			this.OnValueChanged();

			// Each step restarts the idle time that the HV subclass checks.
			this.lastEvent = DateTime.Now.Ticks;
			return this.currentValue();
		}

		public KeyValuePair<int, String> prevValue()
		{
			System.GC.Collect();
			if (this.hasPrev())
			{
                selectedVoltage = _abstractVoltageSelector.prevValue(selectedVoltage);
				this.OnValueChanged();
			}

			this.lastEvent = DateTime.Now.Ticks;
			return this.currentValue();
		}

		public KeyValuePair<int, String> currentValue()
		{
			// The key is the voltage in tenths, e.g. 12.5 gives 125 and the text 12.5 followed by
			// the kV label.
			return new KeyValuePair<int, string>((int)(this.selectedVoltage * 10), String.Format("{0}{1}", this.selectedVoltage.ToString("0.0"), getMessage("Format.kV")));
		}

		public String getLongestValue()
		{
			// Formats the maximum the same way as currentValue.
			return String.Format("{0}{1}", this.maxVoltage.ToString("0.0"), getMessage("Format.kV"));
		}

		public int getCurrentKey()
		{
			return 0;
		}

		public void setCurrentKey(int key)
		{
		}

		#endregion

		#region Events

		/// <summary>
		/// The interface event forwards to a protected event, so OnValueChanged can raise it,
		/// including in subclasses.
		/// </summary>
		event EventHandler<EventArgs> IDataSource.valueChanged
		{
			add { valueChangedEvent += value; }
			remove { valueChangedEvent -= value; }
		}

		protected event EventHandler<EventArgs> valueChangedEvent;

		protected virtual void OnValueChanged()
		{
			if (this.dischargeEnergy != null)
			{
				this.dischargeEnergy.Voltage = this.selectedVoltage;
			}

			// The arrows follow hasPrev and hasNext, so they turn off at the limits.
			this.getNavigationLabel().EnableDownLabel = this.hasPrev();
			this.getNavigationLabel().EnableUpLabel = this.hasNext();

			if (valueChangedEvent != null)
				valueChangedEvent(this, new EventArgs());
		}

		#endregion
	}
}
