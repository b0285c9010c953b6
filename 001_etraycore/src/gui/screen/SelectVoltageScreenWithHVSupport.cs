/*
 * A voltage selection screen for use while the high voltage circuit is prepared. As long as hvon
 * is set, a safety circuit signal or a stretch without user activity leaves the screen in an
 * aborted state. The leave data carries the selected voltage plus the SAFETY_CIRCUIT or TIMEOUT
 * key and the ABORTED key. focus replaces the base behaviour with a switch-to-direct command.
 */
using System;
using System.Windows.Forms;
using static etray_core.Util;
using System.Drawing;

namespace etray_core.gui.screen
{
	/// <summary>
	/// Abstrakte Klasse des Screens, in dem die Spannung gewählt wird.
	/// Mit Unterstützung der Aktivierung des Messkreises.
	/// </summary>
	public abstract class SelectVoltageScreenWithHVSupport : HipotSelectVoltageScreen
	{
		/// <summary>
		/// Keys for the ScreenKeyValueMap passed on when the screen is left.
		/// </summary>
		public static String ABORTED = "svswhvs.hvon.aborted";
		public static String TIMEOUT = "svswhvs.hvon.timeout";
		public static String SAFETY_CIRCUIT = "svswhvs.hvon.sc";
		public static String START_WITH_SELECT_VOLTAGE = "svswhvs.swsl";

		// this flag indicates the HV preparation is done.
		protected bool hvon;

		public SelectVoltageScreenWithHVSupport(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
		{
			// The texts are cleared here; subclass constructors such as
			// SheathfaultSelectVoltageScreen set them afterwards.
			this.captionText = "";
			this.specificationText = "";
			this.descriptionText = "";

			hw = HardwareControllerSingleton.getInstance();
			// hvon takes the hardware state at construction.
			hvon = hw.isHVON();
		}

		/// <summary>
		/// Wird aufgerufen, wenn der Fokus auf diesem Screen liegt.
		/// </summary>
		public override void focus()
		{
			rl.focusOn();
			this.lastEvent = DateTime.Now.Ticks;

			if(getSettings().UnitSettings.HasSwitchArmDirect) {
				HardwareController hw = HardwareControllerSingleton.getInstance();
				// The switch-to-direct message is sent only when the 4 mask in hw.Flags is clear
				// and the hardware is waiting for start or nominal.
				if((hw.Flags & 4) != 4) {
					if(hw.State.Action == Const.Action.AC_WaitForStart || hw.State.Action == Const.Action.AC_WaitingForNominal) {
						hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToDirect));
					}
				}
			}
		}

		public override void processCanMessage(IOBoard.Signal signal)
		{
			// check is stil activated.
			if (!this.hvon)
			{
				return;
			}


			if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
			{
				// hvon is cleared first, so only one leave event is raised and later signals and
				// updates return early.
				this.hvon = false;

				ScreenKeyValueMap sea = new ScreenKeyValueMap();
				sea.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, this.selectedVoltage);
				sea.Add(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT, ((IOBoard.SafetyCircit)signal).Safety);
				sea.Add(SelectVoltageScreenWithHVSupport.ABORTED, true);
				sea.ScreenKey = this.screenKey;
				ScreenEventArgs eventArgs = new ScreenEventArgs();
				eventArgs.StatePersistenz = sea;
				this.leaveScreenEvent(eventArgs);
			}
		}

		public override void update()
		{
			// check is stil activated.
			if (!this.hvon)
			{
				return;
			}

			// focus and every value step refresh lastEvent, so navigating postpones this timeout.
			// On expiry HV is switched off before the screen is left.
			if (Util.lastEventOlderThan(lastEvent, 30000))
			{
				this.hvon = false;
				this.hw.HVOff();

				ScreenKeyValueMap sea = new ScreenKeyValueMap();
				sea.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, this.selectedVoltage);
				sea.Add(SelectVoltageScreenWithHVSupport.TIMEOUT, true);
				sea.Add(SelectVoltageScreenWithHVSupport.ABORTED, true);
				sea.ScreenKey = this.screenKey;
				ScreenEventArgs eventArgs = new ScreenEventArgs();
				eventArgs.StatePersistenz = sea;
				this.leaveScreenEvent(eventArgs);
			}
		}
	}
}
