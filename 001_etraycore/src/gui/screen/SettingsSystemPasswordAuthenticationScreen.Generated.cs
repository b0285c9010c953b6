/*
 * Changing the customer PIN is driven as a state machine advanced by update(). Each _PRE state
 * prepares the label and texts, the plain state accepts key input, and the label's inputFinished
 * moves it to the matching _POST state, which the next update() evaluates. Users below
 * CUSTOMER_EXPERT must first re-enter the current PIN, checked against the stored MD5 hex hash.
 * Everyone then enters the new PIN twice, and it is saved only when both hashes match. Either
 * outcome ends in FINISHED, where OK leaves the screen.
 */
#pragma warning disable 108
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
	internal class ChangeCustomPasswordPin : Screen
	{
		public enum State
		{
			INIT_PRE,
			INIT,
			INIT_POST,
			
			PIN_RELOGIN_PRE,
			PIN_RELOGIN,
			PIN_RELOGIN_POST,
			
			PIN_1_PRE,
			PIN_1,
			PIN_1_POST,
			
			PIN_2_PRE,
			PIN_2,
			PIN_2_POST,
			
			CHECK_PRE,
			CHECK,
			CHECK_POST,
			
			FINISHED
		}
		
		private SelectablePasswordLabel pinLabel;
		/// <summary>
		/// Starts at INIT_PRE, the enum's zero value.
		/// </summary>
		private State state;
		/// <summary>
		/// MD5 hex of the first new-PIN entry, kept until the second entry is compared with it.
		/// </summary>
		private string newPassword;

		public ChangeCustomPasswordPin(Size size, EtrayScreen etrayScreen) : base(ScreenKey.ChangeCustomPasswordPin, size, etrayScreen)
		{
		}

		public override void focus()
		{
			pinLabel.startInput();
		}

		public override void initializeScreen()
		{
			base.initializeScreen();

			etrayScreen.turnNavigationLabelOn();

			Settings settings = SettingsSingleton.getInstance();

			FlowLayoutPanel flowpanel = new FlowLayoutPanel();

			pinLabel = new SelectablePasswordLabel();
			pinLabel.Font = Screen.getSettings().getDefaultFont;
			// The label is sized for four characters, matching the "0000" initial text.
			pinLabel.Size = pinLabel.GetPreferedSize("0000");
			pinLabel.Text = "0000";
			pinLabel.focusOn();
			pinLabel.inputFinished += finishedInput;
			flowpanel.Controls.Add(pinLabel);

			flowpanel.processLayout();
			flowpanel.Location = new Point(settings.DisplaySize.Width / 2 - flowpanel.GetPreferedSize.Width / 2, Util.scaledHeight(150));
			etrayScreen.Controls.Add(flowpanel);
		}
		
		private void changeState(State newState)
		{
			// Logs every transition as "OLD --> NEW".
			TraceMonitor.Debug(String.Format("{0} --> {1}", state.ToString(), newState.ToString()));
			state = newState;
		}

		public override void upPressEvent(object sender, EventArgs ea)
		{
			// Keys change digits only while a PIN is being entered; in every other state they do
			// nothing.
			switch (state)
			{
				case State.PIN_1:
				case State.PIN_2:
				case State.CHECK:
					pinLabel.nextValue();
					break;
			}
		}

		public override void downPressEvent(object sender, EventArgs ea)
		{
			switch (state)
			{
				case State.PIN_1:
				case State.PIN_2:
				case State.CHECK:
					pinLabel.prevValue();
					break;
			}
		}

		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			switch (state)
			{
				case State.PIN_1:
				case State.PIN_2:
				case State.CHECK:
					pinLabel.acceptValue();
					break;
					
				// Only after FINISHED does OK leave the screen.
				case State.FINISHED:
					leaveScreenEvent(new ScreenEventArgs());
					break;
			}
		}

		/// <summary>
		/// Only records which entry finished. The real checks run on the next update() call.
		/// </summary>
		private void finishedInput(object sender, EventArgs ea)
		{
			if (state == State.CHECK)
			{
				changeState(State.CHECK_POST);
			}
			else if (state == State.PIN_1)
			{
				changeState(State.PIN_1_POST);
			}
			else if (state == State.PIN_2)
			{
				changeState(State.PIN_2_POST);
			}
		}

		public override void update()
		{
			// INIT_PRE goes straight to INIT_POST, so the first prompt appears only after two
			// update calls.
			if (state == State.INIT_PRE)
			{
				changeState(State.INIT_POST);
			}
			else if (state == State.INIT_POST)
			{
				// Users below expert level must confirm the current PIN before setting a new one.
				if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.CUSTOMER_EXPERT)
				{
					changeState(State.CHECK_PRE);
				}
				else
				{
					changeState(State.PIN_1_PRE);
				}
			}
			else if (state == State.CHECK_PRE)
			{
				pinLabel.startInput();
				
				CaptionLabel.Text = Screen.getMessage("ChangePassword.Caption");
				descriptionLabel.Text = Screen.getMessage("ChangePassword.Description.Relogin");
				
				changeState(State.CHECK);
			}
			else if (state == State.CHECK_POST)
			{
				// Hashes the entered digits and compares the hex string with the stored
				// CustomerPassword. A mismatch ends in FINISHED with a failure message and a log
				// entry.
				if (Screen.getSettings().CustomerPassword.Equals(Util.byteArrayToHexString(Util.string2MD5(new string(pinLabel.InputPin)))))
				{
					changeState(State.PIN_1_PRE);
				}
				else
				{
					this.getNavigationLabel().EnableOkLabel = true;
					this.getNavigationLabel().EnableUpLabel = false;
					this.getNavigationLabel().EnableDownLabel = false;

					pinLabel.Visible = false;

					CaptionLabel.Text = Screen.getMessage("ChangePassword.Caption");
					descriptionLabel.Text = Screen.getMessage("ChangePassword.Description.Failed");
					InformationLabel.Text = Screen.getMessage("SettingsAuthenticationFaildScreen.Information");
					InformationSecondLabel.Text = Screen.getMessage("SettingsAuthenticationFaildScreen.InformationSecon");

					changeState(State.FINISHED);
					new GenericLogging().AddTextToLog("Customer password change failed");
				}
			}
			else if (state == State.PIN_1_PRE)
			{
				pinLabel.startInput();
				
				CaptionLabel.Text = Screen.getMessage("ChangePassword.Caption");
				descriptionLabel.Text = Screen.getMessage("ChangePassword.Description.NewPin1");
				
				changeState(State.PIN_1);
			}
			else if (state == State.PIN_1_POST)
			{
				newPassword = Util.byteArrayToHexString(Util.string2MD5(new string(pinLabel.InputPin)));
				changeState(State.PIN_2_PRE);
			}
			else if (state == State.PIN_2_PRE)
			{
				pinLabel.startInput();
				
				CaptionLabel.Text = Screen.getMessage("ChangePassword.Caption");
				descriptionLabel.Text = Screen.getMessage("ChangePassword.Description.NewPin2");

				changeState(State.PIN_2);
			}
			else if (state == State.PIN_2_POST)
			{
				string newPasswordRe = Util.byteArrayToHexString(Util.string2MD5(new string(pinLabel.InputPin)));
				// On a match the new hash is stored and persisted. On a mismatch nothing is saved
				// and the failure is logged.
				if (newPassword.Equals(newPasswordRe))
				{
					CaptionLabel.Text = Screen.getMessage("ChangePassword.Caption");
					InformationLabel.Text = Screen.getMessage("ChangePassword.Information.Successful");
					InformationSecondLabel.Text = Screen.getMessage("ChangePassword.InformationSecond.Successful");
					descriptionLabel.Text = Screen.getMessage("General.Return.Description");
					
					Screen.getSettings().CustomerPassword = newPassword;
					Screen.getSettings().store();
					new GenericLogging().AddTextToLog("Customer password changed");
				}
				else
				{
					CaptionLabel.Text = Screen.getMessage("ChangePassword.Caption");
					InformationLabel.Text = Screen.getMessage("SettingsAuthenticationFaildScreen.Information");
					InformationSecondLabel.Text = Screen.getMessage("ChangePassword.InformationSecond.Failed");
					descriptionLabel.Text = Screen.getMessage("General.Return.Description");
					
					new GenericLogging().AddTextToLog("Customer password change failed");
				}
				
				// After both outcomes only OK stays enabled and the PIN label is hidden, so
				// FINISHED accepts nothing but leaving.
				this.getNavigationLabel().EnableOkLabel = true;
				this.getNavigationLabel().EnableUpLabel = false;
				this.getNavigationLabel().EnableDownLabel = false;

				pinLabel.Visible = false;

				changeState(State.FINISHED);
			}
			
		}
	}
}
