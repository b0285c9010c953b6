using static etray_core.Const;
using System.Drawing;
using etray_core.gui.screen;
using static etray_core.Util;

namespace etray_core.Screens.SheathPinpointing
{
	/// <summary>
	/// Screen in dem die Spannung für den Sheathfault ausgesucht wird.
	/// </summary>
	public class SheathfaultSelectVoltageScreen : SelectVoltageScreenWithHVSupport
	{

		#region Konstruktoren

		public SheathfaultSelectVoltageScreen(Size size, EtrayScreen etrayScreen)
			: base(ScreenKey.SheathfaultSelectVoltageScreen, size, etrayScreen)
		{
			// Screencontent
			this.captionText = getMessage("SheathPinpointing.SelectVoltage.Caption");
			this.specificationText = string.Format("{0}:", getMessage("SheathPinpointing.SelectVoltage.Identifier"));
			this.descriptionText = getMessage("SheathPinpointing.SelectVoltage.Description");

			// Selectable Value
			this.maxVoltage = Sheathfault.MaxVoltage;
			this.selectedVoltage = this.maxVoltage;
            // Has no effect right after assigning the maximum.
            if (this.selectedVoltage > maxVoltage)
            {
                this.selectedVoltage = maxVoltage;
            }
            if (!SettingsSingleton.getInstance().MeasurementVoltageAutomatic)
            { // manual measurement voltage
                this.selectedVoltage = Unit.MeasurementVoltageManual();
            }

			this.hw = HardwareControllerSingleton.getInstance();
			this.hvon = this.hw.isHVON();
            this._abstractVoltageSelector = VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
		}

		/// <summary>
		/// Leaves caption texts empty and maxVoltage zero; callers must set them.
		/// </summary>
		public SheathfaultSelectVoltageScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
		{

		}
		#endregion

		#region Abstract

		public override void initializeScreen()
		{
			base.initializeScreen();
			this.enableEngeryLabel();
			this.OnValueChanged();
		}

		public override void initializeScreen(ScreenStatePersistenz sea)
		{
			base.initializeScreen(sea);

            // Clamps stored voltages above the current maximum.
            if (this.selectedVoltage > maxVoltage)
            { // just for emergency, due to there are lot of units which have 55 as selectedVoltage.
                this.selectedVoltage = maxVoltage;
            }
			this.OnValueChanged();
			this.enableEngeryLabel();
            // The status recovery has been implented in the superclass
		}
		#endregion
	}
}
