/*
 * Turns the Locate screen into a sectionalizing screen by setting executeSectionalizing and
 * doneAfterFaultTrace in both constructors. It reroutes CALIBRATED_NEXT to the transformer search.
 * On TDR_TRACE, START starts the transformer search until transformerSearchRealized is set, and
 * after that it falls back to LocateNew's START handling. All other states and buttons go to
 * LocateNew.
 */
using etray_analyze;
using etray_core.gui;
using System;
using System.Drawing;

namespace etray_core.MeasuringMethods
{
	internal class SectionalizingNew : LocateNew
	{
		public SectionalizingNew(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SectionalizingScreenNew, size, etrayScreen)
		{
			// These flags are set after the base constructor has run.
			this.executeSectionalizing = true;
			this.doneAfterFaultTrace = true;
		}

		public SectionalizingNew(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
		{
			this.executeSectionalizing = true;
			this.doneAfterFaultTrace = true;
		}

		public override void setupMeasuringMethod()
		{
			base.setupMeasuringMethod();
			// Replaces the in-handler of CALIBRATED_NEXT so that it jumps straight to
			// CALIBRATED_FINDTRANSFORMERS. The following link makes that state a successor.
			this.CALIBRATED_NEXT.In = (InStateArgs isa) => {
				this.stateEngine.performTo(this.CALIBRATED_FINDTRANSFORMERS);
				return Transition.TransitionState.NEXT;
			};
			this.CALIBRATED_NEXT.addNextState(this.CALIBRATED_FINDTRANSFORMERS);
			// Makes the transformer search reachable from TDR_TRACE for the START press handled in
			// okReleaseEvent.
			this.TDR_TRACE.addNextState(this.CALIBRATED_FINDTRANSFORMERS);
		}

		protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
		{
			if (state != this.TDR_TRACE)
			{
				return base.getButtonDescription(state, button);
			}
			if (button == DynamicStateSupportScreen.Button.START)
			{
				// Differs from LocateNew only through the transformerSearchRealized check. The
				// NEXT label still comes from LocateNew.
				if (this.executeSectionalizing && this.doneAfterFaultTrace && !this.transformerSearchRealized)
				{
					return Screen.getMessage("Locate.Navigation.Measurement.FindTransformers");
				}
				return Screen.getMessage("Locate.Navigation.Measurement.StartFaultTrace");
			}
			else if (button == DynamicStateSupportScreen.Button.SMALL_RETRY)
			{
				return Screen.getMessage("Locate.Navigation.Measurement.RedoFaultTrace");
			}
			else if (button == DynamicStateSupportScreen.Button.OK)
			{
				return Screen.getMessage("General.LeaveTest");
			}
			else
			{
				return base.getButtonDescription(state, button);
			}
		}

		protected override string getDefaultMethodName()
		{
			return Screen.getMessage("Locate.Sectionalizing.Caption");
		}

		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			if (this.currentlyReleaseInvalid)
			{
				return;
			}
			this.currentlyPressed = false;
			if (base.stateEngine.CurrentState != this.TDR_TRACE)
			{
				base.okReleaseEvent(sender, ea);
				return;
			}
			DynamicStateSupportScreen.Button current = base.navigation.Current;
			if (current == DynamicStateSupportScreen.Button.START)
			{
				// START runs the transformer search until it has been realized. After that,
				// LocateNew handles START and goes to voltage selection.
				if (this.executeSectionalizing && this.doneAfterFaultTrace && !this.transformerSearchRealized)
				{
                    this.stateEngine.performTo(this.CALIBRATED_FINDTRANSFORMERS);
					return;
				}
				base.okReleaseEvent(sender, ea);
				return;
			}
			else if (current == DynamicStateSupportScreen.Button.OK)
			{
                this.stateEngine.performTo(base.LEAVE_TEST);
				return;
			}
			else
			{
				base.okReleaseEvent(sender, ea);
				return;
			}
		}
	}
}
