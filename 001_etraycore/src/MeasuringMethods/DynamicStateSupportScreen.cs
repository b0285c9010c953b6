/*
 * Provides an abstract base for measuring screens that can show up to five step-by-step buttons
 * along the bottom of the display, as well as the long flag words that name every button and
 * style. initializeScreen creates, places and hides those button labels, so it must run before any
 * setupCurrentNavigation call. Each setupCurrentNavigation call turns a flag word into a fresh
 * navigation buffer, label visibility and selection handlers. While the state engine is in an
 * action step, up and down keys move through that buffer and an OK release reports the selected
 * button to the state; in other states the key events go to the base screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;



using etray_core.gui.screen;

namespace etray_core.MeasuringMethods
{
	public abstract class DynamicStateSupportScreen : StateSupportScreen
	{
		/// <summary>
		/// Each member is one bit, so a screen passes any set of buttons as one long. From bit 31
		/// on the literals are cast to Int64 first, because in int arithmetic 1 &lt;&lt; 31 gives a
		/// negative number and 1 &lt;&lt; 32 gives 1, as the shift count is taken modulo 32.
		/// </summary>
		public enum Button : long
		{
			START = 1,
			NEXT = 1 << 1,
			CANCEL = 1 << 2,
			OPTION_SIMPLE = 1 << 3,
			DEPRECATED_OPTION_EXTENDED = 1 << 4,
			SMALL_RETRY = 1 << 5,
			OK = 1 << 6,
			SMALL_CANCEL = 1 << 7,
			RETRY = 1 << 8,
			OPTION_SIMPLE_PANEL = 1 << 9,
			OPTION_EXTENDED_PANEL = 1 << 10,
			ZOOM = 1 << 11,
			POSITION_CURSOR_ONE = 1 << 12,
			POSITION_CURSOR_TWO = 1 << 13,
			HOLD_TRACE = 1 << 14,
			MOVE_CABLE_END = 1 << 15,
			CHANGE_RATE_FACTOR = 1 << 16,
			CHANGE_TRANSFORMER_SENSITIVITY = 1 << 17,
			GAIN = 1 << 18,
			PULSEWIDTH = 1 << 19,
			DELAYTIME = 1 << 20,
			OPEN_TRACE_MEMORY = 1 << 21,
			STORE_CURRENT_TRACE = 1 << 22,
			MOVE_ZERO_POINT = 1 << 23,
			MOVE_TRACE_Y = 1 << 24,
			ENABLE_LIVECAPTURING = 1 << 25,
			DISABLE_LIVECAPTURING = 1 << 26,
			ENABLE_GRAPHIC_TRACEVIEW = 1 << 27,
			ENABLE_TEXT_TRACEVIEW = 1 << 28,
			ENABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH = 1 << 29,
			DISABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH = 1 << 30,
			FIND_TRANSFORMERS = (Int64)1 << 31,
			STORE_FULLTRACE_TO_USB = (Int64)1 << 32,
			STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH = (Int64)1 << 33,
			LOAD_TRACE_FROM_MEMORY = (Int64)1 << 34,
			FIND_OPTGAIN_ATPOINT = (Int64)1 << 35,
			MOVE_TRACE = (Int64)1 << 36,
			SMALL_AUTOMATIC = (Int64)1 << 37,
			RETURN = (Int64)1 << 38,
			STEPBYSTEP_NEXTSTEP = (Int64)1 << 39,
			STEPBYSTEP_CANCEL = (Int64)1 << 40,
			STEPBYSTEP_BACK = (Int64)1 << 41,
			STEPBYSTEP_NEXT = (Int64)1 << 42,
			STEPBYSTEP_CANCEL_SHOT = (Int64)1 << 43,
			BUTTON_VAR_01 = (Int64)1 << 44,
			BUTTON_VAR_02 = (Int64)1 << 45,
			FAULT_TRACE_SELECTION = (Int64)1 << 46,
			BUTTON_VAR_04 = (Int64)1 << 47,
			BUTTON_VAR_05 = (Int64)1 << 48,
			/// <summary>
			/// No button; the empty flag word.
			/// </summary>
			NONE = 0,
			/// <summary>
			/// The step-by-step buttons under the names the instruction screens use.
			/// </summary>
			BACK = STEPBYSTEP_BACK,
			/// <summary>
			/// These aliases share the value of their STEPBYSTEP member, so a switch can name only
			/// one member of each pair.
			/// </summary>
			NEXTSTEP = STEPBYSTEP_NEXTSTEP,
			CANCEL_SHOOT = STEPBYSTEP_CANCEL_SHOT,
			/// <summary>
			/// The numbered bits continue after the aliases, up to bit 53.
			/// </summary>
			CANCEL_CHARGED_UP_MEASUREMENT = (Int64)1 << 49,
			CHARGED_UP_RETRY = (Int64)1 << 50,
			SMALL_DIRECT1 = (Int64)1 << 51,
			SMALL_OK1 = (Int64)1 << 52,
			SMALL_OK2 = (Int64)1 << 53,
			/// <summary>
			/// The small button that opens more options: the simple option button.
			/// </summary>
			SMALL_MORE = OPTION_SIMPLE,
			/// <summary>
			/// The set of small repeat buttons: retry with the same values and automatic
			/// adjustment.
			/// </summary>
			SMALL_SET_RETRY = SMALL_RETRY | SMALL_AUTOMATIC
		}

		/// <summary>
		/// Style bits that travel in the same flag word as the buttons, above all button bits. A
		/// screen that shows a style replaces it by buttons in setupCurrentNavigation.
		/// </summary>
		public enum Style : long
		{
			/// <summary>
			/// Bits 57 and 58 sit above the highest button bit, 53, so a style never collides with
			/// a button in a shared flag word.
			/// </summary>
			CABLE_END_DETECTION_ON = (Int64)1 << 57,
			PULSEGENNOTINSTALLED = (Int64)1 << 58,
			/// <summary>
			/// The pair of buttons that cancels or confirms: small cancel and OK.
			/// </summary>
			CANCEL_AND_CONFIRM_BUTTONS = (long)(Button.SMALL_CANCEL | Button.OK)
		}

		/// <summary>
		/// Ready-made flag words for setupCurrentNavigation.
		/// </summary>
		public static class NavigationButtons
		{
			public const long BUTTON_OK = (long)Button.OK;
		}

		/// <summary>
		/// Holds the step-by-step buttons in the order setupCurrentNavigation adds them, and its
		/// Current member is the selected button. Each setup call replaces the buffer, so handlers
		/// attached to an earlier buffer no longer affect the screen.
		/// </summary>
		protected LinearBuffer<Button> navigation = new RingBuffer<Button>();
		protected SelectableImageLabel sbsCancelLabel, sbsNextLabel, sbsNextStepLabel, sbsBackLabel, sbsCancelShotLabel;
		/// <summary>
		/// While true, okReleaseEvent drops the release completely, and currentlyPressed keeps its
		/// value.
		/// </summary>
		protected bool currentlyReleaseInvalid = false;
		protected bool currentlyPressed = false;
		protected long lastPressEvent=0;
		/// <summary>
		/// A flag word that setupCurrentNavigation compares against. If the flags equal it, the
		/// description is cleared and no selection handlers are attached.
		/// </summary>
		public long BUTTON_DISABLE_ALL;

		public DynamicStateSupportScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
			: base(screenKey, size, etrayScreen)
		{
		}

		/// <summary>
		/// Calls the base first so that the caption label and the base controls exist. It then
		/// builds the five labels and positions each one relative to the display or to the next
		/// label.
		/// </summary>
		public override void initializeScreen() {
			base.initializeScreen();

            sbsCancelLabel = (SelectableImageLabel)SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            sbsNextLabel = (SelectableImageLabel)SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            sbsNextStepLabel = (SelectableImageLabel)SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.NEXTSTEP);
            sbsBackLabel = (SelectableImageLabel)SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_BACK);
            sbsCancelShotLabel = (SelectableImageLabel)SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);

            // Centres the next label horizontally above a scaled bottom margin. For example, a
            // display 800 wide and a label 100 wide give x = 350.
            sbsNextLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - sbsNextLabel.Size.Width / 2,
                Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - sbsNextLabel.Size.Height);
            sbsNextLabel.Visible = false;
            
            // The cancel-shot label takes the next label's exact spot, which is why the next-step
            // relocation below checks that both are hidden.
            sbsCancelShotLabel.Location = sbsNextLabel.Location;
            sbsCancelShotLabel.Visible = false;

            sbsNextStepLabel.Location = new Point(sbsNextLabel.Location.X + sbsNextLabel.Size.Width + Util.scaledWidth(10), sbsNextLabel.Location.Y);
            sbsNextStepLabel.Visible = false;

            sbsCancelLabel.Location = new Point(sbsNextLabel.Location.X-sbsBackLabel.Size.Width-Util.scaledWidth(10), sbsNextLabel.Location.Y);
            sbsCancelLabel.Visible = false;
            
            // Places the back label near the bottom-left corner, a quarter of its width in from
            // the left and a quarter of its height above its lowest fitting row.
            sbsBackLabel.Location = new Point(sbsBackLabel.Size.Width/4,Screen.getSettings().DisplaySize.Height-sbsBackLabel.Height-sbsBackLabel.Height/4);            
            sbsBackLabel.Visible = false;

            etrayScreen.Controls.Add(sbsNextLabel);
            etrayScreen.Controls.Add(sbsNextStepLabel);
            etrayScreen.Controls.Add(sbsCancelLabel);
            etrayScreen.Controls.Add(sbsBackLabel);
            etrayScreen.Controls.Add(sbsCancelShotLabel);
			CaptionLabel.Text = getCaptionLabelMessage();
		}

		/// <summary>
		/// Same as the flag-word form, for flags written as a combination of buttons.
		/// </summary>
		protected void setupCurrentNavigation(Button flags, Button button) {
			setupCurrentNavigation((Int64)flags, button);
		}

		/// <summary>
		/// Builds the buffer from the flags, then selects the given button. Any exception from that
		/// assignment is discarded, so the setup still completes.
		/// </summary>
		protected virtual void setupCurrentNavigation(Int64 flags, Button button) {
			setupCurrentNavigation(flags);
			try {
				navigation.Current = button;
			} catch (Exception) {
			}
		}

		/// <summary>
		/// In an action step, the selected buffer entry is mapped to the state's own button value.
		/// A selection outside the five step-by-step buttons leaves PressedButton unchanged.
		/// </summary>
		public override void okReleaseEvent(object sender, EventArgs ea) {
			if (currentlyReleaseInvalid)
				return;
			currentlyPressed = false;
			if (this.stateEngine.CurrentState is DefaultStepByStepScreen.ActionStepState)
			{
				switch (navigation.Current)
				{
					case Button.STEPBYSTEP_NEXTSTEP:
						((DefaultStepByStepScreen.ActionStepState)this.stateEngine.CurrentState).PressedButton = DefaultStepByStepScreen.ActionStepState.Button.NEXTSTEP;
						break;
					case Button.STEPBYSTEP_CANCEL:
						((DefaultStepByStepScreen.ActionStepState)this.stateEngine.CurrentState).PressedButton = DefaultStepByStepScreen.ActionStepState.Button.CANCEL;
						break;
					case Button.STEPBYSTEP_BACK:
						((DefaultStepByStepScreen.ActionStepState)this.stateEngine.CurrentState).PressedButton = DefaultStepByStepScreen.ActionStepState.Button.BACK;
						break;
					case Button.STEPBYSTEP_NEXT:
						((DefaultStepByStepScreen.ActionStepState)this.stateEngine.CurrentState).PressedButton = DefaultStepByStepScreen.ActionStepState.Button.NEXT;
						break;
					case Button.STEPBYSTEP_CANCEL_SHOT:
		                 ((DefaultStepByStepScreen.ActionStepState)this.stateEngine.CurrentState).PressedButton = DefaultStepByStepScreen.ActionStepState.Button.CANCEL_SHOOT;
						break;
				}
			}
			else
			{
				base.okReleaseEvent(sender, ea);
			}
		}

		public override void downPressEvent(object sender, EventArgs ea)
		{
			// Down moves to the previous buffer entry and up to the next one, so the two keys step
			// through the buttons in opposite directions.
			if (this.stateEngine.CurrentState is DefaultStepByStepScreen.ActionStepState)
			{
				navigation.prev();
			}
			else
			{
				base.downPressEvent(sender, ea);
			}
		}

		public override void upPressEvent(object sender, EventArgs ea)
		{
			if (this.stateEngine.CurrentState is DefaultStepByStepScreen.ActionStepState)
			{
				navigation.next();
			}
			else
			{
				base.upPressEvent(sender, ea);
			}
		}

		/// <summary>
		/// Returns the localized label for the selected button. A choice state outside a sub-step
		/// uses the first set of texts. Any other state gets the action texts only if it is an
		/// ActionStepState, and an empty string otherwise, as does any button not listed.
		/// </summary>
		protected virtual string getButtonDescription(State state, Button button)
		{
			if (state is DefaultStepByStepScreen.ChoiceStepModeStepState && !((DefaultStepByStepScreen.ChoiceStepModeStepState)state).InSubStep)
			{
				switch (button)
				{
					case Button.STEPBYSTEP_NEXTSTEP:
						return Screen.getMessage("General.Step-by-Step");
					case Button.STEPBYSTEP_CANCEL:
						return Screen.getMessage("General.Exit");
					case Button.STEPBYSTEP_BACK:
						return Screen.getMessage("General.Back");
					case Button.STEPBYSTEP_NEXT:
						return Screen.getMessage("General.QuickStep");
					case Button.STEPBYSTEP_CANCEL_SHOT:
						return Screen.getMessage("General.Cancel");
					default:
						return "";
				}
			}
			else if (state is DefaultStepByStepScreen.ActionStepState)
			{
				switch (button)
				{
					case Button.STEPBYSTEP_NEXTSTEP:
						return Screen.getMessage("General.NextStep");
					case Button.STEPBYSTEP_CANCEL:
						return Screen.getMessage("General.Exit");
					case Button.STEPBYSTEP_BACK:
						return Screen.getMessage("General.Back");
					case Button.STEPBYSTEP_NEXT:
						return Screen.getMessage("General.Continue");
					case Button.STEPBYSTEP_CANCEL_SHOT:
						return Screen.getMessage("General.Cancel");
					default:
						return "";
				}
			}
			return "";
		}

		protected virtual void setupCurrentNavigation(Int64 flags) {
			// Buttons are added in a fixed order whatever the bit order: back, cancel, next, next
			// step, cancel shot. For example, STEPBYSTEP_BACK | STEPBYSTEP_NEXTSTEP gives the
			// buffer [STEPBYSTEP_BACK, STEPBYSTEP_NEXTSTEP].
			navigation = new RingBuffer<Button>();
			if ((flags & (Int64)Button.STEPBYSTEP_BACK) == (Int64)Button.STEPBYSTEP_BACK) {
				navigation.Add(Button.STEPBYSTEP_BACK);
			}
			if ((flags & (Int64)Button.STEPBYSTEP_CANCEL) == (Int64)Button.STEPBYSTEP_CANCEL) {
				navigation.Add(Button.STEPBYSTEP_CANCEL);
			}
			if ((flags & (Int64)Button.STEPBYSTEP_NEXT) == (Int64)Button.STEPBYSTEP_NEXT) {
				navigation.Add(Button.STEPBYSTEP_NEXT);
			}
			if ((flags & (Int64)Button.STEPBYSTEP_NEXTSTEP) == (Int64)Button.STEPBYSTEP_NEXTSTEP) {
				navigation.Add(Button.STEPBYSTEP_NEXTSTEP);
			}
			if ((flags & (Int64)Button.STEPBYSTEP_CANCEL_SHOT) == (Int64)Button.STEPBYSTEP_CANCEL_SHOT)
			{
				navigation.Add(Button.STEPBYSTEP_CANCEL_SHOT);
			}

			// Each label is visible exactly when its bit is set. Bits outside the five
			// step-by-step buttons have no effect here.
			sbsCancelLabel.Visible = (flags & (Int64)Button.STEPBYSTEP_CANCEL) == (Int64)Button.STEPBYSTEP_CANCEL;
			sbsBackLabel.Visible = (flags & (Int64)Button.STEPBYSTEP_BACK) == (Int64)Button.STEPBYSTEP_BACK;
			sbsNextLabel.Visible = (flags & (Int64)Button.STEPBYSTEP_NEXT) == (Int64)Button.STEPBYSTEP_NEXT;
			sbsNextStepLabel.Visible = (flags & (Int64)Button.STEPBYSTEP_NEXTSTEP) == (Int64)Button.STEPBYSTEP_NEXTSTEP;
            sbsCancelShotLabel.Visible = (flags & (Int64)Button.STEPBYSTEP_CANCEL_SHOT) == (Int64)Button.STEPBYSTEP_CANCEL_SHOT;
            // When next step is the only centre button shown, it moves into the centred spot.
            // Otherwise it goes back to its place to the right of the next label, with a scaled
            // gap, so a shift from an earlier call is undone.
            if (sbsNextStepLabel.Visible && !sbsNextLabel.Visible
			    && !sbsCancelShotLabel.Visible) {
                sbsNextStepLabel.Location = sbsNextLabel.Location;
				
			} else {
                sbsNextStepLabel.Location = new Point(sbsNextLabel.Location.X + sbsNextLabel.Size.Width + Util.scaledWidth(10), sbsNextLabel.Location.Y);
			}


            if (flags == this.BUTTON_DISABLE_ALL)
				descriptionLabel.Text = "";
			else
			{
				// The handlers are attached after the Adds, so only changes made to the buffer
				// after this setup reach them. The first handler highlights just the label that
				// matches Current, and the second rewrites the description for the current state.
				navigation.valueChanged += delegate(object sender, EventArgs ea)
				{
					sbsCancelLabel.Selected = navigation.Current == Button.STEPBYSTEP_CANCEL;
					sbsNextLabel.Selected = navigation.Current == Button.STEPBYSTEP_NEXT;
					sbsNextStepLabel.Selected = navigation.Current == Button.STEPBYSTEP_NEXTSTEP;
					sbsBackLabel.Selected = navigation.Current == Button.STEPBYSTEP_BACK;
                    sbsCancelShotLabel.Selected = navigation.Current == Button.STEPBYSTEP_CANCEL_SHOT;
                };
				navigation.valueChanged += delegate(object sender, EventArgs ea) 
				{
					descriptionLabel.Text = getButtonDescription(this.stateEngine.CurrentState, navigation.Current);
				};
			}
		}

	}
}
