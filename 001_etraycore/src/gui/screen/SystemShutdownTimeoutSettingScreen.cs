/*
 * Lets the user choose the automatic shutdown delay in minutes from
 * Const.SelectableShutdownTimeouts, with int.MaxValue as the key of the Infinite entry. The list
 * keys are the minute values themselves, so ShutdownAfterMinute is preselected and written back
 * directly. A changed value is stored and also recorded in the generic log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class SystemShutdownTimeoutSettingScreen : DefaultRotatingSelectableValueScreen
    {
        public SystemShutdownTimeoutSettingScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SystemShutdownTimeoutSettingScreen, size, etrayScreen)
        {
            captionText = getMessage("ShutdownTimeoutSetting.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("ShutdownTimeoutSetting.Identifier"));
            Settings settings = Screen.getSettings();

            this.values = new List<KeyValuePair<int, string>>();
            foreach(int minute in Const.SelectableShutdownTimeouts)
            {
                // A finite minute value uses the translated XMin format filled with the number.
                // int.MaxValue gets the Infinite text with no argument.
                if (minute != int.MaxValue)
                {
                    this.values.Add(new KeyValuePair<int, string>(minute, String.Format(settings.Translator.getTranslation( "ShutdownTimeoutSetting.XMin"), minute)));
                }
                else
                {
                    this.values.Add(new KeyValuePair<int, string>(minute, String.Format(settings.Translator.getTranslation("ShutdownTimeoutSetting.Infinite"))));
                }
            }
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                KeyValuePair<int, string> current = rl.Current;
                // The description follows the same split, so int.MaxValue never reaches the
                // minutes format.
                if (current.Key == int.MaxValue)
                {
                    descriptionLabel.Text = getMessage("ShutdownTimeoutSetting.Infinite.Description");
                }
                else
                {
                    descriptionLabel.Text = String.Format(getMessage("ShutdownTimeoutSetting.XMin.Description"), rl.Current.Key);
                }
            };

            rl.DataSource.setCurrentKey(Screen.getSettings().ShutdownAfterMinute);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            // Nothing is stored or logged when the choice equals the current setting. The log line
            // reads the value back after it is set, so the Infinite choice is logged as the number
            // int.MaxValue.
            if (getSettings().ShutdownAfterMinute != rl.Current.Key)
            {
                getSettings().ShutdownAfterMinute = rl.Current.Key;
                getSettings().store();

                GenericLogging gLog = new GenericLogging();
                gLog.AddTextToLog($"System shutoff set to { getSettings().ShutdownAfterMinute.ToString() } min");
            }

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
