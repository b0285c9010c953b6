using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// First step into the trace memory: one entry per day that holds traces, newest first, plus
    /// "All" and "Return". A day leaves with its first TraceInfo as the chosen item (the
    /// ViewController looks the day's traces up by its date); "All" and "Return" leave with those
    /// strings.
    /// </summary>
    public class TraceListDateScreen : DefaultScrollingMenuScreen
    {
        /// <summary>
        /// Chosen item for all stored traces.
        /// </summary>
        public const string ITEM_ALL = "All";

        /// <summary>
        /// Chosen item for going back to the screen that opened the trace memory.
        /// </summary>
        public const string ITEM_RETURN = "Return";

        public TraceListDateScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.TraceListDateScreen, size, etrayScreen)
        {
            List<Util.TraceInfo> days = new List<Util.TraceInfo>();
            Dictionary<Util.TraceInfo, int> counts = new Dictionary<Util.TraceInfo, int>();
            foreach (KeyValuePair<string, List<Util.TraceInfo>> day in Util.readAvailableTraceInformationsByDate())
            {
                if (day.Value == null || day.Value.Count == 0)
                {
                    continue;
                }
                days.Add(day.Value[0]);
                counts.Add(day.Value[0], day.Value.Count);
            }
            days.Sort(delegate(Util.TraceInfo a, Util.TraceInfo b) { return DateTime.Compare(b.DateTime, a.DateTime); });

            foreach (Util.TraceInfo ti in days)
            {
                string date = String.Format(Screen.getMessage("Format.Date"), ti.DateTime);
                menuItems.Add(new MenuItem()
                {
                    key = ti,
                    value = String.Format("{0} ({1})", date, counts[ti]),
                    text = String.Format(Screen.getMessage("TraceListDateScreen.Day.Description"), date, counts[ti])
                });
            }
            menuItems.Add(new MenuItem() { key = ITEM_ALL, value = Screen.getMessage("TraceListDateScreen.All"), text = Screen.getMessage("TraceListDateScreen.All.Description") });
            menuItems.Add(new MenuItem() { key = ITEM_RETURN, value = Screen.getMessage("General.Return"), text = Screen.getMessage("General.Return.Description") });
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            // The list starts below the caption.
            sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));

            CaptionLabel.Text = Screen.getMessage("Settings.TraceMemory");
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
        /// A stored position is restored only while its day still holds traces; otherwise the
        /// list starts at the top.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            StatePersistenz statePersistenz = ssp as StatePersistenz;
            if (statePersistenz == null)
            {
                initializeScreen();
                return;
            }

            extParams = statePersistenz.Values;
            initializeScreen();
            foreach (MenuItem mi in menuItems)
            {
                if (mi.key.Equals(statePersistenz.ChosenItem))
                {
                    sil.ViewIndex = statePersistenz.ViewIndex;
                    sil.Current = new KeyValuePair<object, string>(mi.key, mi.value.ToString());
                    break;
                }
            }
        }
    }
}
