using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// The traces of one day (state value KEY_TRACE_LIST, a List of TraceInfo), newest first.
    /// Choosing a trace, or the whole day, leaves with a ScreenKeyValueMap naming it under
    /// TraceListFunctionScreen.KEY_TRACES_SINGLE or KEY_TRACES_DAY_ALL, which the ViewController
    /// hands to the function screen; "Return" leaves with a CancelScreenEventArgs back to the days.
    /// </summary>
    public class TraceViewScreen : DefaultScrollingMenuScreen
    {
        /// <summary>
        /// State key of the day's traces, a List of Util.TraceInfo.
        /// </summary>
        public const string KEY_TRACE_LIST = "key.traceview.trace.list";

        public enum Field
        {
            AllOfDay,
            Return
        }

        private List<Util.TraceInfo> traces;

        public TraceViewScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.TraceViewScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            if (traces == null)
            {
                traces = new List<Util.TraceInfo>();
            }
            buildMenuItems();
            base.initializeScreen();
            // The list starts below the caption.
            sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));

            CaptionLabel.Text = (traces.Count > 0)
                ? String.Format(Screen.getMessage("Format.Date"), traces[0].DateTime)
                : Screen.getMessage("Settings.TraceMemory");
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
        /// Expects the ScreenKeyValueMap with KEY_TRACE_LIST that the ViewController (or this
        /// screen's own leave event) stored.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            ScreenKeyValueMap values = ssp as ScreenKeyValueMap;
            if (values != null && values.Value(KEY_TRACE_LIST) is List<Util.TraceInfo>)
            {
                traces = new List<Util.TraceInfo>((List<Util.TraceInfo>) values.Value(KEY_TRACE_LIST));
            }
            initializeScreen();

            // Back from the function screen the viewed trace is selected again, if it still exists.
            if (values != null && values.Value(TraceListFunctionScreen.KEY_TRACES_SINGLE) is Util.TraceInfo)
            {
                Util.TraceInfo last = (Util.TraceInfo) values.Value(TraceListFunctionScreen.KEY_TRACES_SINGLE);
                foreach (MenuItem mi in menuItems)
                {
                    if (mi.key == (object) last)
                    {
                        sil.Current = new KeyValuePair<object, string>(mi.key, mi.value.ToString());
                        break;
                    }
                }
            }
        }

        public override void okReleaseEvent(object sender, EventArgs e)
        {
            object chosen = sil.Current.Key;

            if (chosen is Field && (Field) chosen == Field.Return)
            {
                leaveScreenEvent(new CancelScreenEventArgs());
                return;
            }

            ScreenKeyValueMap values = new ScreenKeyValueMap();
            values.Add(KEY_TRACE_LIST, traces);
            if (chosen is Util.TraceInfo)
            {
                values.Add(TraceListFunctionScreen.KEY_TRACES_SINGLE, chosen);
            }
            else if (traces.Count > 0)
            {
                values.Add(TraceListFunctionScreen.KEY_TRACES_DAY_ALL, traces[0]);
            }

            ChosenMenuItemEventArgs sea = new ChosenMenuItemEventArgs();
            sea.ChosenItem = chosen;
            sea.StatePersistenz = values;
            leaveScreenEvent(sea);
        }

        private void buildMenuItems()
        {
            menuItems.Clear();

            List<Util.TraceInfo> sorted = new List<Util.TraceInfo>(traces);
            sorted.Sort(delegate(Util.TraceInfo a, Util.TraceInfo b) { return DateTime.Compare(b.DateTime, a.DateTime); });
            foreach (Util.TraceInfo ti in sorted)
            {
                menuItems.Add(new MenuItem()
                {
                    key = ti,
                    value = String.Format("{0} {1}", ti.TraceIdAsFormatString, String.Format(Screen.getMessage("Format.Time"), ti.DateTime)),
                    text = ti.FileName
                });
            }
            if (traces.Count > 0)
            {
                menuItems.Add(new MenuItem() { key = Field.AllOfDay, value = Screen.getMessage("TraceViewScreen.AllOfDay"), text = Screen.getMessage("TraceViewScreen.AllOfDay.Description") });
            }
            menuItems.Add(new MenuItem() { key = Field.Return, value = Screen.getMessage("General.Return"), text = Screen.getMessage("General.Return.Description") });
        }
    }
}
