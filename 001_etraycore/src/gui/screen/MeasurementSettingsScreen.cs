/*
 * Builds the measurement settings menu in the constructor, choosing which entries to show from the
 * current settings and the unit's hardware. Each entry pairs a Field key with a caption and a
 * description message. Entries appear in the order they are added, which differs from the enum's
 * order, and Return is always added last. The conditions are evaluated only in the constructor, so
 * settings changed later do not alter this instance's entry list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    public class MeasurementSettingsScreen : DefaultScrollingMenuScreen
    {
        /// <summary>
        /// Keys for the menu entries. The numeric order here is not the display order, which
        /// follows the Add calls in the constructor.
        /// </summary>
        public enum Field
        {
            MeasurementSettingsUnit,
            MeasurementSettingsV2,
            MeasurementSettingsNVP,
            MeasurementSettingsStartAutomatic,
            MeasurementSettingsVoltageAutomatic,
            MeasurementSettingsDelaytime,
            MeasurementSettingsSheathVoltageLimit,
            MeasurementSettingsContinousTesting,
            MeasurementSettingsSetupStartMarker,
            MeasurementSettingsFaultDelay,
            MeasurementSettingsPulseWidth,
            MeasurementSettingsGain,
            MeasurementSettingsRange,
            MeasurementSettingsTDRMode,
            Return
        }

        public MeasurementSettingsScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MeasurementSettingsScreen, size, etrayScreen)
        {
            Settings settings = getSettings();

            menuItems.Add(new MenuItem { key = Field.MeasurementSettingsUnit, value = getMessage("MeasurementSettingsScreen.MeasurementSettingsUnit"), text = getMessage("MeasurementSettingsScreen.MeasurementSettingsUnit.Description") });

            // The V2 and NVP entries are mutually exclusive. Both need a length unit other than
            // Auto, but V2 needs rate unit None while NVP needs rate unit NVP. With Auto length,
            // neither is shown.
            if ((Settings.MeasuringUnitFactor)Screen.getSettings().MeasuringUnitLength != Settings.MeasuringUnitFactor.Auto 
                && Screen.getSettings().RateUnit == Settings.RateFactor.None)
            {
                menuItems.Add(new MenuItem { key = Field.MeasurementSettingsV2, value = getMessage("MeasurementSettingsScreen.MeasurementSettingsV2"), text = getMessage("MeasurementSettingsScreen.MeasurementSettingsV2.Description") });
            }

            if ((Settings.MeasuringUnitFactor)Screen.getSettings().MeasuringUnitLength != Settings.MeasuringUnitFactor.Auto
                && Screen.getSettings().RateUnit == Settings.RateFactor.NVP)
            {
                menuItems.Add(new MenuItem { key = Field.MeasurementSettingsNVP, value = getMessage("MeasurementSettingsScreen.MeasurementSettingsNVP"), text = getMessage("MeasurementSettingsScreen.MeasurementSettingsNVP.Description") });
            }

            string rangeDescription;
            MenuItemStatus status;

            // On a multishot capture board the TDR mode and range entries are added. The range
            // entry's description and status depend on the multishot TDR mode.
            if (Const.CaptureBoardType.MULTISHOT == getSettings().UnitSettings.CaptureBoardType)
            {
                menuItems.Add(new MenuItem { key = Field.MeasurementSettingsTDRMode, value = getMessage("MeasurementSettingsScreen.TDRMode"), text = getMessage("MeasurementSettingsScreen.TDRMode.Description")});

                rangeDescription = String.Empty;
                // Manual mode gives the range entry Normal status and the regular description. Any
                // other mode flags it with Warning status and the auto-range description.
                if (Settings.TDRMode.Manual == SettingsSingleton.getInstance().MultishotTdrMode)
                {
                    rangeDescription = getMessage("MeasurementSettings.Range.Description");
                    status = MenuItemStatus.Normal;
                }
                else
                {
                    rangeDescription = getMessage("MeasurementSettings.Range.Auto.Description");
                    status = MenuItemStatus.Warning;
                }

                menuItems.Add(new MenuItem { key = Field.MeasurementSettingsRange, value = getMessage("MeasurementSettings.MeasurementSettingsTDRRange"), text = rangeDescription, itemStatus = status });
            }

            // Delay time and fault delay are offered only when Util.Unit.hasMultishotBoard reports
            // false, which is a separate check from the CaptureBoardType test above. The fault
            // delay entry uses fixed English text instead of message lookups.
            if (!Util.Unit.hasMultishotBoard())
            {
                menuItems.Add(new MenuItem { key = Field.MeasurementSettingsDelaytime, value = getMessage("MeasurementSettingsScreen.MeasurementSettingsDelaytime"), text = getMessage("MeasurementSettingsScreen.MeasurementSettingsDelaytime.Description") });
                menuItems.Add(new MenuItem { key = Field.MeasurementSettingsFaultDelay, value = "Fault Delay", text = "Set up fault delay value" });
            }

            menuItems.Add(new MenuItem { key = Field.MeasurementSettingsStartAutomatic, value = getMessage("MeasurementSettingsScreen.ReleaseHV"), text = getMessage("MeasurementSettingsScreen.ReleaseHV.Description") });
            menuItems.Add(new MenuItem { key = Field.MeasurementSettingsVoltageAutomatic, value = getMessage("MeasurementSettingsScreen.VoltageHV"), text = getMessage("MeasurementSettingsScreen.VoltageHV.Description") });


            // The sheath voltage limit entry needs Hipot or Sheathtest enabled, and a unit type
            // other than TDR3050 and TDR3060.
            if(settings.UnitSettings.Hipot || settings.UnitSettings.Sheathtest)
            {
                if (settings.UnitSettings.UnitType != Const.UnitType.UN_TDR3050 &&
                    settings.UnitSettings.UnitType != Const.UnitType.UN_TDR3060)
                {
                    menuItems.Add(new MenuItem { key = Field.MeasurementSettingsSheathVoltageLimit, value = getMessage("Settings.SheathVoltageLimit"), text = getMessage("Settings.SheathVoltageLimit.Description") });
                }
            }

            // The continuous testing entry uses the same conditions, so it appears exactly when
            // the sheath voltage limit entry does, directly after it.
            if (settings.UnitSettings.Hipot || settings.UnitSettings.Sheathtest)
            {
                if (settings.UnitSettings.UnitType != Const.UnitType.UN_TDR3050 &&
                    settings.UnitSettings.UnitType != Const.UnitType.UN_TDR3060)
                {
                    menuItems.Add(new MenuItem { key = Field.MeasurementSettingsContinousTesting, value = getMessage("Settings.Continuous"), text = getMessage("Settings.Continuous.Description") });
                }
            }

            menuItems.Add(new MenuItem { key = Field.MeasurementSettingsSetupStartMarker, value = getMessage("MeasurementSettingsScreen.MeasurementSettingsSetupStartMarker"), text = getMessage("MeasurementSettingsScreen.MeasurementSettingsSetupStartMarker.Descript") });
            menuItems.Add(new MenuItem { key = Field.Return, value = getMessage("General.Return"), text = getMessage("General.Return.Description") });

        }

        public override void initializeScreen()
        {
            // The base setup runs first, so the navigation label and arrow states set below take
            // precedence over anything it sets.
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
            
        }
    }
}
