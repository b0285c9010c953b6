/*
 * Lets the user pick the capture board type (shown as TDR-Board) from the Const.CaptureBoardType
 * members that PossibleHardwareConfigurations allows for the unit type. Each enum member is stored
 * under its integer value as key, with its name as the label. A switch on the selection fills the
 * description line. On exit, a changed type is written into the pending ChangedUnitSettings, or
 * into a checked clone of UnitSettings when nothing is pending yet.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsCaptureBoardScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Board type on entry, held as its numeric value as a short so it can be compared with the
        /// selected key.
        /// </summary>
        short oldValue;
        public UnitSettingsCaptureBoardScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsCaptureBoardScreen, size, etrayScreen)
        {
            captionText = "TDR-Board";
            specificationText = "Type:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (Const.CaptureBoardType captureBoardValue in PossibleHardwareConfigurations.possibleCaptureBoardValues(uc.UnitType))
            {
                // The enum's integer value is the key, and its name is the text shown in the list.
                values.Add(new KeyValuePair<int, string>((int)captureBoardValue, string.Format("{0}", captureBoardValue.ToString())));
            }


        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                KeyValuePair<int, string> current = rl.Current;
                // The key is cast back to the enum to choose a description. Any member without a
                // case falls to the default branch and clears the label.
                switch (((Const.CaptureBoardType)current.Key))
                {
                    case Const.CaptureBoardType.PB_R3: descriptionLabel.Text = "Rev. 3, 8 pulses, normal range"; break;
                    case Const.CaptureBoardType.PB_R3_Ext: descriptionLabel.Text = "Rev. 3, 8 pulses, ext. range, int. trigger"; break;
                    case Const.CaptureBoardType.PB_R4_4P: descriptionLabel.Text = "Rev. 4, 4 pulses, ext. range, int. trigger"; break;
                    case Const.CaptureBoardType.PB_R4_8P: descriptionLabel.Text = "Rev. 4, 8 pulses, ext. range, int. trigger"; break;
                    case Const.CaptureBoardType.MP1: descriptionLabel.Text = "Dalleno Pulse Board, 8 pulses, ext. range, int. trigger"; break;
                    case Const.CaptureBoardType.MULTISHOT: descriptionLabel.Text = "Dalleno Multishot Pulse Board, int. trigger"; break;
                    default: descriptionLabel.Text = ""; break;
                }
            };
            // Whichever settings object is in effect supplies the enum, and it is narrowed to
            // short before being used as the key to select.
            oldValue = (short)(Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.CaptureBoardType : Screen.getSettings().UnitSettings.CaptureBoardType);
            rl.DataSource.setCurrentKey(oldValue);
            rl.focusOn();
        }



        public override void finishScreen()
        {
            // Both sides are compared as short, and the enum is restored from the int key when it
            // is stored.
            if (oldValue != (short)rl.Current.Key)
            {
                if (Screen.getSettings().ChangedUnitSettings != null)
                {
                    Screen.getSettings().ChangedUnitSettings.CaptureBoardType = (Const.CaptureBoardType)rl.Current.Key;
                }
                else
                {
                    // The first change starts from UnitSettings.Clone, and checkConfig's result
                    // becomes ChangedUnitSettings.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.CaptureBoardType = (Const.CaptureBoardType)rl.Current.Key;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
