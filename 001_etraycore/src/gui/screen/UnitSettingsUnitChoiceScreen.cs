/*
 * Lets the user choose the hardware unit type from nine fixed entries and prepares a pending
 * configuration when the choice differs from the active unit. The constructor fills the shared
 * rotating-value list with the type enum values as keys and their formatted names as text. focus
 * preselects the active unit type and keeps the description in step with the selection.
 * finishScreen writes only into ChangedUnitSettings, never into UnitSettings, and passes any
 * pending configuration through PossibleHardwareConfigurations.checkConfig before leaving the
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using etray_core.gui;

namespace etray_core.gui.screen
{
    /// <summary>
    /// rl, values, captionText, specificationText and descriptionLabel are inherited from
    /// DefaultRotatingSelectableValueScreen.
    /// </summary>
    public class UnitSettingsUnitChoiceScreen : DefaultRotatingSelectableValueScreen
    {
        public UnitSettingsUnitChoiceScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsUnitChoiceScreen, size, etrayScreen)
        {
            // The caption and type label are fixed English text rather than getMessage lookups.
            captionText = "Select Type of Unit";
            specificationText = "Type" + ":";

            // Keys are Const.UnitType values as ints. finishScreen switches on the same ints, so a
            // type added here needs a matching case there.
            values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_EZRestore, Util.Format.formatUnitTypeName(Const.UnitType.UN_EZRestore)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_EZThump, Util.Format.formatUnitTypeName(Const.UnitType.UN_EZThump)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_EZThump_V2, Util.Format.formatUnitTypeName(Const.UnitType.UN_EZThump_V2)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_EZThump_V3, Util.Format.formatUnitTypeName(Const.UnitType.UN_EZThump_V3)));            
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_SmartThump, Util.Format.formatUnitTypeName(Const.UnitType.UN_SmartThump)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_TDR3050, Util.Format.formatUnitTypeName(Const.UnitType.UN_TDR3050)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_TDR3060, Util.Format.formatUnitTypeName(Const.UnitType.UN_TDR3060)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_SmartThump_V2, Util.Format.formatUnitTypeName(Const.UnitType.UN_SmartThump_V2)));
            values.Add(new KeyValuePair<int, string>((int)Const.UnitType.UN_MThump, Util.Format.formatUnitTypeName(Const.UnitType.UN_MThump)));
        }

        public override void focus()
        {
            // Subscribed before setCurrentKey so the description can also cover the preselected
            // type; the text is built with the same formatter as the list entries.
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                descriptionLabel.Text = "Unit is an " + Util.Format.formatUnitTypeName((Const.UnitType)rl.Current.Key);
            };

            // Preselects the type from the active UnitSettings, not from any pending
            // ChangedUnitSettings.
            rl.DataSource.setCurrentKey((int)Screen.getSettings().UnitSettings.UnitType);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            // Each case replaces ChangedUnitSettings with a fresh UnitConfig only when the chosen
            // type differs from the active one. Picking the active type leaves whatever
            // ChangedUnitSettings already held, possibly null. For example, with active type A,
            // choosing A creates nothing, while choosing B creates a new config of type B.
            switch (rl.DataSource.getCurrentKey())
            {
                case (int)Const.UnitType.UN_EZRestore:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_EZRestore)
                    {
                        // A fresh UnitConfig drops every field of any earlier pending change, not
                        // just the type.
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_EZRestore;
                    }
                    break;
                case (int)Const.UnitType.UN_EZThump:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_EZThump)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_EZThump;
                        // This case and the next two also set Thumping to true and Voltage to 12
                        // on the fresh config; the other six types set only UnitType.
                        Screen.getSettings().ChangedUnitSettings.Thumping = true;
                        Screen.getSettings().ChangedUnitSettings.Voltage = 12;
                    }
                    break;
                case (int)Const.UnitType.UN_EZThump_V2:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_EZThump_V2)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_EZThump_V2;
                        Screen.getSettings().ChangedUnitSettings.Thumping = true;
                        Screen.getSettings().ChangedUnitSettings.Voltage = 12;
                    }
                    break;
                case (int)Const.UnitType.UN_EZThump_V3:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_EZThump_V3)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_EZThump_V3;
                        Screen.getSettings().ChangedUnitSettings.Thumping = true;
                        Screen.getSettings().ChangedUnitSettings.Voltage = 12;
                    }
                    break;
                case (int)Const.UnitType.UN_SmartThump:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_SmartThump)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_SmartThump;
                    }
                    break;
                case (int)Const.UnitType.UN_TDR3050:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_TDR3050)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_TDR3050;
                    }
                    break;
                case (int)Const.UnitType.UN_TDR3060:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_TDR3060)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_TDR3060;
                    }
                    break;
                case (int)Const.UnitType.UN_SmartThump_V2:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_SmartThump_V2)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_SmartThump_V2;
                    }
                    break;
                case (int)Const.UnitType.UN_MThump:
                    if (Screen.getSettings().UnitSettings.UnitType != Const.UnitType.UN_MThump)
                    {
                        Screen.getSettings().ChangedUnitSettings = new Settings.UnitConfig();
                        Screen.getSettings().ChangedUnitSettings.UnitType = Const.UnitType.UN_MThump;
                    }
                    break;
            }

            // Only a pending configuration is checked, and the value checkConfig returns replaces
            // it.
            if (Screen.getSettings().ChangedUnitSettings != null)
            {
                Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(Screen.getSettings().ChangedUnitSettings);
            }

            // The screen is left whether or not a configuration was prepared.
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
