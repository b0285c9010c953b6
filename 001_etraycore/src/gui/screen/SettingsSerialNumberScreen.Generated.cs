/*
 * A screen for editing the unit serial number one character at a time through a SerialNumberLabel,
 * which initializeScreen creates and centers. Up and down change the current character, and OK
 * moves to the next position. When the label raises inputFinished, the new number is stored and
 * logged only if it differs, and the screen is left.
 */
#pragma warning disable 108
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
	internal class SerialNumberInputScreen : Screen
	{
		/// <summary>
		/// Created in initializeScreen, so focus must not run before it.
		/// </summary>
		private SerialNumberLabel laSN;

		public SerialNumberInputScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SerialNumberInputScreen, size, etrayScreen)
		{
		}

		public override void focus()
		{
			laSN.Visible = true;
		}

		public override void initializeScreen()
		{
			base.initializeScreen();

			etrayScreen.turnNavigationLabelOn();

			Settings settings = SettingsSingleton.getInstance();

			// Level 1:
			this.laSN = new SerialNumberLabel(10);
			laSN.Font = Screen.getSettings().getDefaultFont;
			laSN.Size = laSN.GetPreferedSize();
			laSN.SerialNumber = settings.SerialNumber.ToCharArray();
			laSN.inputFinished += finishedInput;
			// Centers the label horizontally using the display width and half the label width.
			laSN.Location = new Point(settings.DisplaySize.Width / 2 - laSN.Size.Width / 2, Util.scaledHeight(150));

			etrayScreen.Controls.Add(laSN);

			CaptionLabel.Text = "Serial number";
			descriptionLabel.Text = "Set serial number of the unit";
		}

		public override void upPressEvent(object sender, EventArgs ea)
		{
			this.laSN.nextValue();
		}

		public override void downPressEvent(object sender, EventArgs ea)
		{
			this.laSN.prevValue();
		}

		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			this.laSN.nextCharPosition();
		}

		private void finishedInput(object sender, EventArgs ea)
		{
			string newValue = new string(this.laSN.SerialNumber);
			// Settings are stored and a log entry written only when the number actually changed.
			if (newValue != null && !Screen.getSettings().SerialNumber.Equals(newValue))
			{
				Screen.getSettings().SerialNumber = newValue;
				Screen.getSettings().store();

				GenericLogging gl = new GenericLogging();
				gl.AddTextToLog("Serial number updated: " + newValue);
			}

			// Leaves the screen whether the number changed or not.
			leaveScreenEvent(new ScreenEventArgs());
		}
	}
}
