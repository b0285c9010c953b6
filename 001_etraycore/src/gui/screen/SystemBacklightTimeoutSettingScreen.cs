/*
 * Lets the user choose a backlight timeout from Const.SelectableBacklightTimeouts. Each entry's
 * key is the minute count itself, with int.MaxValue as the key of the Infinite entry. focus
 * preselects the stored BacklightTimeout and keeps the description in step with the selection.
 * finishScreen saves a changed choice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class SystemBacklightTimeoutSettingScreen : DefaultRotatingSelectableValueScreen
    {
        public SystemBacklightTimeoutSettingScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SystemBacklightTimeoutSettingScreen, size, etrayScreen)
        {
            captionText = getMessage("BacklightTimeoutSetting.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("BacklightTimeoutSetting.Identifier"));
            Settings settings = Screen.getSettings();

            this.values = new List<KeyValuePair<int, string>>();
            foreach(int minute in Const.SelectableBacklightTimeouts)
            {
                // A finite minute value gets the translated XMin format filled with that number.
                // int.MaxValue instead gets the Infinite text and no argument.
                if (minute != int.MaxValue)
                {
                    this.values.Add(new KeyValuePair<int, string>(minute, String.Format(settings.Translator.getTranslation( "BacklightTimeoutSetting.XMin"), minute)));
                }
                else
                {
                    this.values.Add(new KeyValuePair<int, string>(minute, String.Format(settings.Translator.getTranslation("BacklightTimeoutSetting.Infinite"))));
                }
            }
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                KeyValuePair<int, string> current = rl.Current;
                if (current.Key == int.MaxValue)
                {
                    descriptionLabel.Text = getMessage("BacklightTimeoutSetting.Infinite.Description");
                }
                else
                {
                    // The description follows the same split, so int.MaxValue never reaches the
                    // minutes format.
                    descriptionLabel.Text = String.Format(getMessage("BacklightTimeoutSetting.XMin.Description"), rl.Current.Key);
                }
            };

            // The stored timeout is used directly as the key, so it has to be one of the
            // selectable minute values to be found in the list.
            rl.DataSource.setCurrentKey(Screen.getSettings().BacklightTimeout);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            if (getSettings().BacklightTimeout != rl.Current.Key)
            {
                getSettings().BacklightTimeout = rl.Current.Key;
                getSettings().store();
            }

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
