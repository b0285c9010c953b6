using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Asks what to do with the chosen traces: export them to USB, delete them or, when the trace
    /// memory was opened from a measurement, load one back into it. Which traces are meant is
    /// carried in the state values under one of KEY_TRACES_ALL, KEY_TRACES_DAY_ALL (a TraceInfo
    /// of that day) or KEY_TRACES_SINGLE (one TraceInfo); KEY_CALLED_FROM names the screen to go
    /// back to. The ViewController reads them from the StatePersistenz of the leave event.
    /// </summary>
    public class TraceListFunctionScreen : DefaultScrollingMenuScreen
    {
        public enum Function
        {
            Export,
            Delete,
            Load,
            None
        }

        /// <summary>
        /// The screen key to go back to (also kept in Memory while a measurement opened the trace
        /// memory).
        /// </summary>
        public const string KEY_CALLED_FROM = "key.tracelist.called.from";
        public const string KEY_TRACES_ALL = "key.tracelist.traces.all";
        public const string KEY_TRACES_DAY_ALL = "key.tracelist.traces.day.all";
        public const string KEY_TRACES_SINGLE = "key.tracelist.traces.single";

        public TraceListFunctionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.TraceListFunctionScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            if (extParams == null)
            {
                extParams = new ScreenKeyValueMap();
            }
            buildMenuItems();
            base.initializeScreen();
            // The list starts below the caption.
            sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));

            CaptionLabel.Text = Screen.getMessage("TraceListFunctionScreen.Caption");
            etrayScreen.getNavigationPanel().EnableDownLabel = true;
            etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

        /// <summary>
        /// One line fewer than a plain menu, because the caption takes the top of the display.
        /// </summary>
        protected override int drawableLines()
        {
            if (!getSettings().NavigationEnabled) return 3; else return 2;
        }

        /// <summary>
        /// Takes the values either bare (a ScreenKeyValueMap) or inside a StatePersistenz, which
        /// also restores the chosen entry.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            if (ssp is StatePersistenz)
            {
                StatePersistenz statePersistenz = (StatePersistenz) ssp;
                extParams = statePersistenz.Values;
                initializeScreen();
                sil.ViewIndex = statePersistenz.ViewIndex;
                if (statePersistenz.ChosenItem is Function && map.ContainsKey(statePersistenz.ChosenItem))
                {
                    sil.Current = new System.Collections.Generic.KeyValuePair<object, string>(statePersistenz.ChosenItem, map[statePersistenz.ChosenItem].value.ToString());
                }
                return;
            }

            extParams = ssp as ScreenKeyValueMap;
            initializeScreen();
        }

        /// <summary>
        /// Loading makes sense for one trace only, and only when a measurement is waiting for it.
        /// </summary>
        private void buildMenuItems()
        {
            menuItems.Clear();

            if (extParams.ContainsKey(KEY_TRACES_SINGLE) && Memory.getInstance().get(KEY_CALLED_FROM) != null)
            {
                menuItems.Add(new MenuItem() { key = Function.Load, value = Screen.getMessage("TraceListFunctionScreen.Load"), text = Screen.getMessage("TraceListFunctionScreen.Load.Description") });
            }
            menuItems.Add(new MenuItem() { key = Function.Export, value = Screen.getMessage("TraceListFunctionScreen.Export"), text = Screen.getMessage("TraceListFunctionScreen.Export.Description") });
            menuItems.Add(new MenuItem() { key = Function.Delete, value = Screen.getMessage("TraceListFunctionScreen.Delete"), text = Screen.getMessage("TraceListFunctionScreen.Delete.Description") });
            menuItems.Add(new MenuItem() { key = Function.None, value = Screen.getMessage("General.Return"), text = Screen.getMessage("General.Return.Description") });
        }
    }
}
