/*
 * Lets the user pick a backlight contrast level from Const.SelectableBacklightContrast and applies
 * each choice to the backlight at once as a live preview. Keys are array indices, and the
 * in-memory BacklightContrast setting follows the selection as it changes. finishScreen stores the
 * settings and calls safeRegistry only if the final key differs from the value captured when the
 * screen was built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class SystemBacklightContrastSettingScreen : DefaultLinearSelectableValueScreen
    {
        /// <summary>
        /// Contrast as it was at construction time. finishScreen compares against this because the
        /// live setting is already overwritten while the user selects.
        /// </summary>
        private int storedValue;

        public SystemBacklightContrastSettingScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SystemBacklightContrastSettingScreen, size, etrayScreen)
        {
            captionText = getMessage("BacklightContrastSetting.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("BacklightContrastSetting.Identifier"));
            Settings settings = Screen.getSettings();
            storedValue = settings.BacklightContrast;

            this.values = new List<KeyValuePair<int, string>>();
            for (int selection = 0; selection < Const.SelectableBacklightContrast.Length; selection++)
            {
                values.Add(new KeyValuePair<int, string>(selection, Screen.getMessage(String.Format("BacklightContrastSetting.Contrast.{0}",Const.SelectableBacklightContrast[selection]))));
            }
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea)
            {
                descriptionLabel.Text = getMessage(String.Format("BacklightContrastSetting.Contrast.{0}.Description", Const.SelectableBacklightContrast[rl.Current.Key]));
            };

            
            // Updates the setting and turns the backlight on only when the key actually differs,
            // so repeated events for the same key do nothing.
            rl.DataSource.valueChanged += delegate (object sender, EventArgs ea)
            {
                if (getSettings().BacklightContrast != rl.Current.Key)
                {
                    getSettings().BacklightContrast = rl.Current.Key;
                    BacklightCtrl.getInstance().on(false);
                }
            };

            rl.DataSource.setCurrentKey(Screen.getSettings().BacklightContrast);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            if (storedValue != rl.Current.Key)
            {
                getSettings().store();
                BacklightCtrl.getInstance().safeRegistry(false);
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
