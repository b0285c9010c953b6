/*
 * Six screens let the user toggle one boolean unit-configuration flag each, all built on
 * DefaultRotatingSelectableValueScreen and all following one pattern. The constructor fills the
 * rotating list from PossibleHardwareConfigurations, reading the pending ChangedUnitSettings if
 * one exists and otherwise the stored UnitSettings. focus then preselects the current flag and
 * hooks a handler that rewrites the description label as the selection moves. finishScreen writes
 * the choice only when it differs from the value captured in focus, so focus must run before
 * finishScreen. The write goes either into the existing pending config or into a checked clone of
 * UnitSettings, and the screen is then left.
 */
#pragma warning disable 108
using System;
using System.Collections.Generic;
using System.Drawing;


namespace etray_core.gui.screen
{
	/// <summary>
	/// Edits the LongDischargeTime flag. Unlike the other five screens, its allowed options depend
	/// on both the unit type and the voltage.
	/// </summary>
	internal class UnitSettingsLongDischargeTimeScreen : DefaultRotatingSelectableValueScreen
	{
		/// <summary>
		/// Flag value captured in focus. finishScreen compares against it to decide whether
		/// anything must be written.
		/// </summary>
		private bool oldValue;

		public UnitSettingsLongDischargeTimeScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.UnitSettingsLongDischargeTimeScreen, size, etrayScreen)
		{
			captionText = "Long Discharge Time";
			specificationText = "Value:";
			values = new List<KeyValuePair<int, string>>();

			// Reads pending edits first, so options follow changes already made in other screens
			// but not yet saved. Falls back to the stored configuration.
			Settings.UnitConfig settings = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
			foreach (bool currentValue in PossibleHardwareConfigurations.possibleLongDischargeTimeValues(settings.UnitType, settings.Voltage))
			{
				// Maps true to key 1 with "Yes" and false to key 0 with "No". If the possible
				// values are only {false}, the list holds a single "No" entry.
				values.Add(new KeyValuePair<int, string>(currentValue ? 1 : 0, currentValue ? "Yes" : "No"));
			}
		}

		public override void focus()
		{
			// Key 1 shows "6 sec"; any other key shows "3 sec (default)".
			rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
			{
				descriptionLabel.Text = rl.Current.Key == 1 ? "6 sec" : "3 sec (default)";
			};

			// Uses the same pending-first rule as the constructor, so the preselection matches
			// what the options were built from.
			this.oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.LongDischargeTime : Screen.getSettings().UnitSettings.LongDischargeTime;
			// Preselects the entry whose key encodes the current flag: 1 for true, 0 for false.
			rl.DataSource.setCurrentKey(oldValue ? 1 : 0);

			rl.focusOn();
		}

		public override void finishScreen()
		{
			// Key 1 means the user chose "Yes".
			bool value = rl.Current.Key == 1;
			// Nothing is written when the value is unchanged. Merely visiting the screen therefore
			// never creates a ChangedUnitSettings.
			if (oldValue != value)
			{
				// A pending config already exists, so it is edited in place and checkConfig is not
				// called again.
				if (Screen.getSettings().ChangedUnitSettings != null)
				{
					Screen.getSettings().ChangedUnitSettings.LongDischargeTime = value;
				}
				else
				{
					// First change in this session: the stored settings are cloned so UnitSettings
					// stays untouched. The clone, passed through checkConfig, becomes the pending
					// config.
					Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
					newSettings.LongDischargeTime = value;
					Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(newSettings);
				}
			}

			// Leaves the screen whether or not anything changed.
			leaveScreenEvent(new ScreenEventArgs());
		}
	}

	/// <summary>
	/// Edits the ICE flag. Options depend only on the unit type, and the description reads "ICE
	/// ENABLED" for key 1, else "ICE DISABLED".
	/// </summary>
	internal class UnitSettingsICEScreen : DefaultRotatingSelectableValueScreen
	{
		private bool oldValue;

		public UnitSettingsICEScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.UnitSettingsICEScreen, size, etrayScreen)
		{
			captionText = "ICE";
			specificationText = "Value:";
			values = new List<KeyValuePair<int, string>>();

			Settings.UnitConfig settings = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
			foreach (bool currentValue in PossibleHardwareConfigurations.possibleICEValues(settings.UnitType))
			{
				values.Add(new KeyValuePair<int, string>(currentValue ? 1 : 0, currentValue ? "Yes" : "No"));
			}
		}

		public override void focus()
		{
			rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
			{
				descriptionLabel.Text = "ICE" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
			};

			this.oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.ICE : Screen.getSettings().UnitSettings.ICE;
			rl.DataSource.setCurrentKey(oldValue ? 1 : 0);

			rl.focusOn();
		}

		/// <summary>
		/// Same write rule as the other screens: in place when a pending config exists, otherwise a
		/// checked clone of UnitSettings.
		/// </summary>
		public override void finishScreen()
		{
			bool value = rl.Current.Key == 1;
			if (oldValue != value)
			{
				if (Screen.getSettings().ChangedUnitSettings != null)
				{
					Screen.getSettings().ChangedUnitSettings.ICE = value;
				}
				else
				{
					Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
					newSettings.ICE = value;
					Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(newSettings);
				}
			}

			leaveScreenEvent(new ScreenEventArgs());
		}
	}

	/// <summary>
	/// Edits the Burning flag. Options come from possibleBurningValues for the unit type; this
	/// class is public while its siblings are internal.
	/// </summary>
	public class UnitSettingsBrennenScreen : DefaultRotatingSelectableValueScreen
	{
		private bool oldValue;

		public UnitSettingsBrennenScreen (Size size, EtrayScreen etrayScreen) : base (ScreenKey.UnitSettingsBrennenScreen, size, etrayScreen)
		{
			captionText = "Burning";
			specificationText = "Value:";
			values = new List<KeyValuePair<int, string>>();

			Settings.UnitConfig settings = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
			foreach (bool currentValue in PossibleHardwareConfigurations.possibleBurningValues(settings.UnitType))
			{
				values.Add(new KeyValuePair<int, string>(currentValue ? 1 : 0, currentValue ? "Yes" : "No"));
			}
		}

		public override void focus()
		{
			rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
			{
				descriptionLabel.Text = "Burning" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
			};

			this.oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Burning : Screen.getSettings().UnitSettings.Burning;
			rl.DataSource.setCurrentKey(oldValue ? 1 : 0);

			rl.focusOn();
		}

		public override void finishScreen()
		{
			bool value = rl.Current.Key == 1;
			if (oldValue != value)
			{
				if (Screen.getSettings().ChangedUnitSettings != null)
				{
					Screen.getSettings().ChangedUnitSettings.Burning = value;
				}
				else
				{
					Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
					newSettings.Burning = value;
					Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(newSettings);
				}
			}

			leaveScreenEvent(new ScreenEventArgs());
		}
	}

	/// <summary>
	/// Edits the Sheathfault flag. Options come from possibleSheathfaultValues for the current unit
	/// type.
	/// </summary>
	internal class UnitSettingsSheathfaultScreen : DefaultRotatingSelectableValueScreen
	{
		private bool oldValue;

		public UnitSettingsSheathfaultScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.UnitSettingsSheathfaultScreen, size, etrayScreen)
		{
			captionText = "Sheathfault";
			specificationText = "Value:";
			values = new List<KeyValuePair<int, string>>();

			Settings.UnitConfig settings = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
			foreach (bool currentValue in PossibleHardwareConfigurations.possibleSheathfaultValues(settings.UnitType))
			{
				values.Add(new KeyValuePair<int, string>(currentValue ? 1 : 0, currentValue ? "Yes" : "No"));
			}
		}

		public override void focus()
		{
			rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
			{
				descriptionLabel.Text = "Sheathfault" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
			};

			this.oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Sheathfault : Screen.getSettings().UnitSettings.Sheathfault;
			rl.DataSource.setCurrentKey(oldValue ? 1 : 0);

			rl.focusOn();
		}

		public override void finishScreen()
		{
			bool value = rl.Current.Key == 1;
			if (oldValue != value)
			{
				if (Screen.getSettings().ChangedUnitSettings != null)
				{
					Screen.getSettings().ChangedUnitSettings.Sheathfault = value;
				}
				else
				{
					Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
					newSettings.Sheathfault = value;
					Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(newSettings);
				}
			}

			leaveScreenEvent(new ScreenEventArgs());
		}
	}

	/// <summary>
	/// Edits the Sheathtest flag. Options come from possibleSheathtestValues for the current unit
	/// type.
	/// </summary>
	internal class UnitSettingsSheathtestScreen : DefaultRotatingSelectableValueScreen
	{
		private bool oldValue;

		public UnitSettingsSheathtestScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.UnitSettingsSheathtestScreen, size, etrayScreen)
		{
			captionText = "Sheathtest";
			specificationText = "Value:";
			values = new List<KeyValuePair<int, string>>();

			Settings.UnitConfig settings = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
			foreach (bool currentValue in PossibleHardwareConfigurations.possibleSheathtestValues(settings.UnitType))
			{
				values.Add(new KeyValuePair<int, string>(currentValue ? 1 : 0, currentValue ? "Yes" : "No"));
			}
		}

		public override void focus()
		{
			rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
			{
				descriptionLabel.Text = "Sheathtest" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
			};

			this.oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Sheathtest : Screen.getSettings().UnitSettings.Sheathtest;
			rl.DataSource.setCurrentKey(oldValue ? 1 : 0);

			rl.focusOn();
		}

		public override void finishScreen()
		{
			bool value = rl.Current.Key == 1;
			if (oldValue != value)
			{
				if (Screen.getSettings().ChangedUnitSettings != null)
				{
					Screen.getSettings().ChangedUnitSettings.Sheathtest = value;
				}
				else
				{
					Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
					newSettings.Sheathtest = value;
					Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(newSettings);
				}
			}

			leaveScreenEvent(new ScreenEventArgs());
		}
	}

	/// <summary>
	/// Edits the Thumping flag. Options come from possibleThumpingValues for the current unit type.
	/// </summary>
	internal class UnitSettingsThumpingScreen : DefaultRotatingSelectableValueScreen
	{
		private bool oldValue;

		public UnitSettingsThumpingScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.UnitSettingsThumpingScreen, size, etrayScreen)
		{
			captionText = "Thumping";
			specificationText = "Value:";
			values = new List<KeyValuePair<int, string>>();

			Settings.UnitConfig settings = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
			foreach (bool currentValue in PossibleHardwareConfigurations.possibleThumpingValues(settings.UnitType))
			{
				values.Add(new KeyValuePair<int, string>(currentValue ? 1 : 0, currentValue ? "Yes" : "No"));
			}
		}

		public override void focus()
		{
			rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
			{
				descriptionLabel.Text = "Thumping" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
			};

			this.oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Thumping : Screen.getSettings().UnitSettings.Thumping;
			rl.DataSource.setCurrentKey(oldValue ? 1 : 0);

			rl.focusOn();
		}

		public override void finishScreen()
		{
			bool value = rl.Current.Key == 1;
			// As in the sibling screens, only a changed value is written, so an unchanged visit
			// leaves the pending configuration as it was.
			if (oldValue != value)
			{
				if (Screen.getSettings().ChangedUnitSettings != null)
				{
					Screen.getSettings().ChangedUnitSettings.Thumping = value;
				}
				else
				{
					Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
					newSettings.Thumping = value;
					Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(newSettings);
				}
			}

			leaveScreenEvent(new ScreenEventArgs());
		}
	}
}
