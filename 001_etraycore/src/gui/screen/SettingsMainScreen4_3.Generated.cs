/*
 * The top-level settings menu is assembled on DefaultScrollingMenuScreen. The constructor appends
 * MenuItems in the order they are shown, each keyed by a Field value. Items use localized texts
 * from Screen.getMessage, or fixed English for the service-only entries. Which items appear
 * depends on the logged-in user level, unit model, display, capture board type, stored traces and
 * USB contents, all checked once at construction. initializeScreen then sets up the navigation
 * arrows.
 */
#pragma warning disable 108
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


namespace etray_core.gui.screen
{
	public class SettingsMainScreen : DefaultScrollingMenuScreen
	{
		/// <summary>
		/// Keys that identify menu entries. The displayed order follows the Add calls in the
		/// constructor, not this enum's order; for example, SystemInfo is shown before
		/// ChangePassword.
		/// </summary>
		public enum Field
		{
			LockSettings,
			DateTime,
			RunMode,
			Language,
			MeasurementSettings,
			CableListOption,
			TDRUsedOnUnit,
			JogdialReverseSettings,
			DefaultUserMode, 
			LogoSettings,
			BacklightSettings,
			ShutdownSettings,
			TraceMemory,
			ChangePassword,
			Update,
			SystemInfo,
			UnitSettings,
			CanMonitor, 
			CalibrateTdrBoard,
			SerialNumber,
			Logging,
			LocateOptionSettings,
			SpecialCharacters,
			SampleStateEngine,
			BackfeedSwitchTestScreen,
			EtrayTrackerScreen,
			Return,
			Exit,
			SystemMemInfoScreen,
			IOTests
		}
		
		public SettingsMainScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SettingsMain, size, etrayScreen)
		{
			Settings settings = Screen.getSettings();

			menuItems.Add(new MenuItem(){key = Field.LockSettings, value = Screen.getMessage("Settings.LockSettings"), text = Screen.getMessage("Settings.LockSettings.Description")});
			menuItems.Add(new MenuItem(){key = Field.DateTime, value = Screen.getMessage("Settings.DateTime"), text = Screen.getMessage("Settings.DateTime.Description")});
			
			// Uses equality, so only exactly TORTEDOR_SERVICE gets Run Mode. The >= checks below
			// also admit any level ordered above it.
			if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				menuItems.Add(new MenuItem(){key = Field.RunMode, value = "Run Mode", text = "Set Production/Development Mode"});
			}
			
			menuItems.Add(new MenuItem(){key = Field.Language, value = Screen.getMessage("Settings.Language"), text = Screen.getMessage("Settings.Language.Description")});
			menuItems.Add(new MenuItem(){key = Field.MeasurementSettings, value = Screen.getMessage("Settings.MeasurementSettings"), text = Screen.getMessage("Settings.MeasurementSettings.Description")});
			menuItems.Add(new MenuItem(){key = Field.CableListOption, value = Screen.getMessage("Settings.CableListOptions"), text = Screen.getMessage("Settings.CableListOptions.Description")});

			// The TDR-usage entry is offered only on the models these decoder checks accept.
			if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060())
			{
				menuItems.Add(new MenuItem(){key = Field.TDRUsedOnUnit, value = Screen.getMessage("Settings.TDRUsedOnUnit"), text = Screen.getMessage("Settings.TDRUsedOnUnit.Description")});
			}

			menuItems.Add(new MenuItem(){key = Field.DefaultUserMode, value = Screen.getMessage("Settings.UserMode"), text = Screen.getMessage("Settings.UserMode.Description")});

			// The comparison relies on the enum's ordering of user levels: service level and
			// anything above it.
			if (Screen.getSettings().LoggedInUser >= Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				menuItems.Add(new MenuItem(){key = Field.LogoSettings, value = Screen.getMessage("Settings.LogoSettings"), text = Screen.getMessage("Settings.LogoSettings.Description")});
			}

			// Shown only when the configured display size supports backlight adjustment.
			if (PossibleHardwareConfigurations.isDisplayBacklightAdjustable(SettingsSingleton.getInstance().DisplaySize))
			{
				menuItems.Add(new MenuItem(){key = Field.BacklightSettings, value = Screen.getMessage("Settings.BacklightSettings"), text = Screen.getMessage("Settings.BacklightSettings.Description")});	
			}

			// Hidden for the UN_TDR3050 unit type and shown for every other type.
			if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_TDR3050)
			{
				menuItems.Add(new MenuItem(){key = Field.ShutdownSettings, value = Screen.getMessage("Settings.ShutdownSettings"), text = Screen.getMessage("Settings.ShutdownSettings.Description")});
			}
			
			if (Util.isOneOrMoreTracesAvailable())
			{
				menuItems.Add(new MenuItem(){key = Field.TraceMemory, value = Screen.getMessage("Settings.TraceMemory"), text = Screen.getMessage("Settings.TraceMemory.Description")});
			}
			
			// Experts and above always see Update. Lower users see it only when a USB device is
			// present and its update root directory exists.
			if (Screen.getSettings().LoggedInUser >= Settings.LoggedInUserType.CUSTOMER_EXPERT || (Util.isUsbAvailable() && Util.getUsbUpdateRoot().Exists))
			{
				menuItems.Add(new MenuItem(){key = Field.Update, value = Screen.getMessage("Settings.Update"), text = Screen.getMessage("Settings.Update.Description")});
			}

			menuItems.Add(new MenuItem(){key = Field.SystemInfo, value = Screen.getMessage("Settings.SystemInfo"), text = Screen.getMessage("Settings.SystemInfo.Description")});
			menuItems.Add(new MenuItem(){key = Field.ChangePassword, value = Screen.getMessage("Settings.ChangePassword"), text = Screen.getMessage("Settings.ChangePassword.Description")});
						
			// Shown if any of the expert-view permissions applies, or for exactly the service
			// user. The description text then distinguishes factory defaults (service) from user
			// settings.
			if ((Util.canViewSectionalizingAsExpert()) || (Util.canViewSheathFaultAsExpert()) || (Util.canViewICEAsExpert()) || (Util.canViewExtendedRangeAsExpert()) ||
			    (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE))
			{
				menuItems.Add(new MenuItem(){key = Field.UnitSettings, value = "Unit configuration", text = SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE ? "Factory default configuration" : "User configurable settings"});
			}

			if (Screen.getSettings().LoggedInUser >= Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				menuItems.Add(new MenuItem(){key = Field.CanMonitor, value = "CAN monitor", text = "Start CAN monitor tool"});
				
				// Board calibration is omitted when the capture board is MULTISHOT.
				if (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType != Const.CaptureBoardType.MULTISHOT)
				{
					menuItems.Add(new MenuItem(){key = Field.CalibrateTdrBoard, value = "Calibrate TDR board", text = "Adjust pulse amplitudes"});
				}
				
				menuItems.Add(new MenuItem(){key = Field.EtrayTrackerScreen, value = "ETray tracker", text = "Show tracked values"});
				
				menuItems.Add(new MenuItem(){key = Field.SerialNumber, value = "Serial number", text = "Set-up serial number"});
				
				menuItems.Add(new MenuItem(){key = Field.Logging, value = "Logging", text = "Copy logfile to USB & set-up logging"});
				
				menuItems.Add(new MenuItem(){key = Field.IOTests, value = "I/O Tests", text = "microSD and USB read/write tests"});
			}
			
			menuItems.Add(new MenuItem(){key = Field.LocateOptionSettings, value = Screen.getMessage("Settings.LocateOptions"), text = Screen.getMessage("Settings.LocateOptions.Description")});

			if (Screen.getSettings().LoggedInUser >= Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				menuItems.Add(new MenuItem(){key = Field.SystemMemInfoScreen, value = "Memory information", text = "Display memory utilisation"});
				
				menuItems.Add(new MenuItem(){key = Field.Exit, value = "Stop GUI", text = "Leave application"});
			}

			// Return is added unconditionally and always last, so it ends the list for every user.
			menuItems.Add(new MenuItem(){key = Field.Return, value = Screen.getMessage("General.Return"), text = Screen.getMessage("General.Return.Description")});
		}

		public override void initializeScreen()
		{
			// Runs base initialization first, then configures navigation so that only the down
			// arrow is enabled on entry.
			base.initializeScreen();

			etrayScreen.turnNavigationLabelOn();
			etrayScreen.getNavigationPanel().EnableDownLabel = true;
			etrayScreen.getNavigationPanel().EnableUpLabel = false;
		}
	}
}
