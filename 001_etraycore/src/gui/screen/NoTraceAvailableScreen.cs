using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// This screen is used when the user selects a menu entry for which a trace is neccessary but the trace storage
    /// does not contain any traces. If there are traces available the screen will immediately leave.
    /// To use this screen the size ScreenStatePersistanz input structure has to be set to
    /// @link ScreenKeyValueMap @endlink with the key
    /// @link TraceListFunctionScreen#KEY_CALLED_FROM @endlink.
    /// </summary>
    /// \ingroup etray_core_gui_screen
    class NoTraceAvailableScreen : DefaultMessageScreen
    {
        ScreenKey calledFrom;

        public NoTraceAvailableScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.NoTraceAvailableScreen, size, etrayScreen)
        {
            caption = getMessage("Settings.TraceMemory");
        }

        /// <summary>
        /// Only shows the message and selects OK; any key press then leaves the screen.
        /// </summary>
        public override void focus()
        {
            InformationLabel.Text = getMessage("ErrorMSG.NoTraceAvailable");
            okLabel.Visible = true;
            okLabel.Selected = true;
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            leaveScreenEvent(new ScreenEventArgs());
        }

        /// <summary>
        /// The calling screen key is always passed back so the caller can return to where it came
        /// from.
        /// </summary>
        public override void leaveScreenEvent(ScreenEventArgs ea)
        {
            ScreenKeyValueMap skvm = new ScreenKeyValueMap();
            skvm.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
            ea.StatePersistenz = skvm;
            base.leaveScreenEvent(ea);
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            ScreenKeyValueMap skvm = (ScreenKeyValueMap)sea;
            // The input must be a ScreenKeyValueMap with KEY_CALLED_FROM set; otherwise the casts
            // throw.
            calledFrom = (ScreenKey)skvm.Value(TraceListFunctionScreen.KEY_CALLED_FROM);
        }
    }
}
