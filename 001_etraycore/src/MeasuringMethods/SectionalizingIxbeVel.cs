using System;
using System.Drawing;

namespace etray_core.MeasuringMethods
{
	/// <summary>
	/// Sectionalizing with the fault trace first (unit setting Sectionalizing = 2, "Shooting
	/// first"). SectionalizingNew searches the transformers right after calibration; this variant
	/// starts with the fault trace like LocateNew and offers the transformer search on the trace
	/// once a fault trace has been shot.
	/// </summary>
	internal class SectionalizingIxbeVel : LocateNew
	{
		public SectionalizingIxbeVel(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SectionalizingScreenNew, size, etrayScreen)
		{
			this.executeSectionalizing = true;
			this.doneAfterFaultTrace = false;
		}

		public SectionalizingIxbeVel(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
		{
			this.executeSectionalizing = true;
			this.doneAfterFaultTrace = false;
		}

		public override void setupMeasuringMethod()
		{
			base.setupMeasuringMethod();
			// The search is started from the trace, so the trace must be able to reach it.
			this.TDR_TRACE.addNextState(this.CALIBRATED_FINDTRANSFORMERS);
		}

		protected override string getDefaultMethodName()
		{
			return Screen.getMessage("Locate.Sectionalizing.Caption");
		}

		/// <summary>
		/// Once a fault trace has been shot, whatever its result, Start on the trace offers the
		/// transformer search (see LocateNew.getButtonDescription) until it has been carried out.
		/// </summary>
		protected override long getButtonConfig(ChangeArgs ca, out long overrideSelect)
		{
			if (this.shootReleased)
			{
				this.doneAfterFaultTrace = true;
			}
			long buttonConfig = base.getButtonConfig(ca, out overrideSelect);
			if (buttonConfig != 0 && this.doneAfterFaultTrace && !this.transformerSearchRealized)
			{
				buttonConfig |= (long)DynamicStateSupportScreen.Button.START;
			}
			return buttonConfig;
		}

		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			if (this.currentlyReleaseInvalid)
			{
				return;
			}

			if (base.stateEngine.CurrentState == this.TDR_TRACE
				&& base.navigation.Current == DynamicStateSupportScreen.Button.START
				&& this.doneAfterFaultTrace && !this.transformerSearchRealized)
			{
				this.currentlyPressed = false;
				this.stateEngine.performTo(this.CALIBRATED_FINDTRANSFORMERS);
				return;
			}

			base.okReleaseEvent(sender, ea);
		}
	}
}
