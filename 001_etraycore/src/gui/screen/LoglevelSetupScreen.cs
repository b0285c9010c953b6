/*
 * Lets the user choose between the error and debug log levels in a linear selector. The current
 * level is preselected on focus; on leaving, the selection is written to the settings and
 * TraceMonitor is notified.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using etray_core.gui;
using etray_core.gui.screen;
using etray_core;


namespace etray_core.gui.screen
{
    class LoglevelSetupScreen : DefaultLinearSelectableValueScreen
    {
        

        public LoglevelSetupScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.LoglevelSetupScreen, size, etrayScreen) 
        {
            captionText = Screen.getMessage("LoglevelSettings.Caption");
            specificationText = Screen.getMessage("LoglevelSettings.Identifier") +":";

            values = new List<KeyValuePair<int, String>>();

            values.Add(new KeyValuePair<int, string>((int)Settings.Loglevel.ERROR, Screen.getMessage("LoglevelSettings.Level.Error")));
            values.Add(new KeyValuePair<int, string>((int)Settings.Loglevel.DEBUG, Screen.getMessage("LoglevelSettings.Level.Debug")));

        }

        public override void focus()
        {
            rl.DataSource.setCurrentKey((int)getSettings().LogLevel);

            rl.focusOn();
        }

        public override void finishScreen()
        {
            // The selected key is cast back to Settings.Loglevel and assigned on every exit,
            // changed or not, and loglevelChanged() is called before the screen is left.
            getSettings().LogLevel = (Settings.Loglevel)rl.Current.Key;
            TraceMonitor.loglevelChanged();
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
