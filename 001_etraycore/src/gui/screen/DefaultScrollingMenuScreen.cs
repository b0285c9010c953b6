/*
 * Scrolling menu screen whose items subclasses add to menuItems before initializeScreen. That
 * method drops items with a repeated key, keeping the first, and builds a ScrollingItemList from
 * each key and its value text. It then wires the list's events. Selection changes keep
 * selectedMenuItems, the description text and its colour in step. Reaching either end of the list
 * disables the matching navigation arrow. OK leaves the screen with the chosen key and a
 * StatePersistenz snapshot, which initializeScreen(ScreenStatePersistenz) later uses to restore
 * the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    public class DefaultScrollingMenuScreen : Screen
    {
        public enum MenuItemStatus { Normal, Warning };
        /// <summary>
        /// One entry: key identifies it in map and in the list, value's ToString is the displayed
        /// line, and text goes to the description label.
        /// </summary>
        public class MenuItem
        {
            public object key;
            public object value;
            public String text;
            public MenuItemStatus itemStatus;
        }
        /// <summary>
        /// Leave-event data carrying the key of the item confirmed with OK.
        /// </summary>
        public class ChosenMenuItemEventArgs : ScreenEventArgs
        {
            private object chosenItem;
            public object ChosenItem
            {
                get { return chosenItem; }
                set { chosenItem = value; }
            }
        }
        /// <summary>
        /// Snapshot taken on OK, so that returning to this screen can restore the chosen item,
        /// scroll position and extra values.
        /// </summary>
        public class StatePersistenz : ScreenStatePersistenz
        {
            public object ChosenItem { get; set; }
            public int ViewIndex { get; set; }
            public ScreenKeyValueMap Values { get; set; }
        }

        /// <summary>
        /// Created in initializeScreen and released in Dispose; every key and restore handler uses
        /// it, so it needs initializeScreen first.
        /// </summary>
        protected ScrollingItemList sil;
        protected List<MenuItem> menuItems = new List<MenuItem>();
        /// <summary>
        /// Passed through unchanged: read from a restored snapshot and copied into the next one on
        /// OK.
        /// </summary>
        protected ScreenKeyValueMap extParams;
        /// <summary>
        /// Maps each key to the first menu item with that key; it is rebuilt on every
        /// initializeScreen.
        /// </summary>
        protected Dictionary<object, MenuItem> map;
        /// <summary>
        /// Holds the currenty selected menu item and is intendet to be used in a sub class
        /// on the OK button pressed event, giving the changes a chance to change
        /// dynamicly any needed state.
        /// </summary>
        protected MenuItem selectedMenuItems;

        #region Events which handle the state of the navigation label
        /// <summary>
        /// At either end, disabling the arrow also moves the navigation cursor to OK.
        /// </summary>
        protected virtual void firstItemSelected(object sender, EventArgs e)
        {
            getNavigationLabel().EnableUpLabel = false;
            getNavigationLabel().Current = CmdLabel.Field.Ok;
        }
        protected virtual void firstItemNotSelected(object sender, EventArgs e)
        {
            getNavigationLabel().EnableUpLabel = true;
        }
        protected virtual void lastItemSelected(object sender, EventArgs e)
        {
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().Current = CmdLabel.Field.Ok;
        }
        protected virtual void lastItemNotSelected(object sender, EventArgs e)
        {
            getNavigationLabel().EnableDownLabel = true;
        }
        #endregion

        public DefaultScrollingMenuScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        /// <summary>
        /// Releases the scrolling list and clears the reference.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            sil.Dispose();
            sil = null;
        }

        public override void focus()
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOn(); // manual direct navigation icons

            // make items unqiue by keys
            List<KeyValuePair<object, string>> items = new List<KeyValuePair<object, string>>();
            // Items added to menuItems after this point only appear after the next
            // initializeScreen.
            map = new Dictionary<object, MenuItem>();

            foreach (MenuItem mi in menuItems)
            {
                // A repeated key is skipped, so the first item wins; a null key makes ContainsKey
                // throw.
                if (!map.ContainsKey(mi.key))
                {
                    KeyValuePair<object, string> kv = new KeyValuePair<object, string>(mi.key, mi.value.ToString());
                    items.Add(kv);
                    map.Add(mi.key, mi);
                }
            }

            sil = intanziateScrollingItemList(items);
            // Width is the display width minus a scaled 40; height is line height times
            // drawableLines, e.g. 3 lines while navigation is enabled.
            sil.Size = new Size(getSettings().DisplaySize.Width - Util.scaledWidth(40), Util.scaledHeight(sil.getLineHight() * drawableLines()));
            // Centred horizontally, a scaled 20 from the top.
            sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(20));
            sil.initialize();
            etrayScreen.Controls.Add(sil);

            // The end-of-list handlers keep the navigation arrows in step with the selection.
            sil.firstItemSelected += new EventHandler<EventArgs>(this.firstItemSelected);
            sil.lastItemSelected += new EventHandler<EventArgs>(this.lastItemSelected);
            sil.firstItemNotSelected += new EventHandler<EventArgs>(this.firstItemNotSelected);
            sil.lastItemNotSelected += new EventHandler<EventArgs>(this.lastItemNotSelected);

            sil.valueChanged += new EventHandler<EventArgs>(this.valueChanged);

            // When the same instance is initialized again, the item selected before is shown
            // selected.
            if (selectedMenuItems != null)
            {
                sil.Current = new KeyValuePair<object, string>(selectedMenuItems.key, selectedMenuItems.value.ToString());
            }
            // This runs valueChanged so that selectedMenuItems and the description match the list
            // before any key press.
            sil.valueChangedEvent(); // assure initial event
        }

        /// <summary>
        /// Override this method to implement specific Scrolling item lists, i.e. to
        /// use a different Font.
        /// </summary>
        protected virtual ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, string>> list)
        {
            return new ScrollingItemList(list.ToArray(), getSettings().getDefaultFont);
        }

        /// <summary>
        /// Determine the number of clear drawable lines of this scrolling menu.
        /// Switch off navigation bar becomes 4 lines on display available.
        /// </summary>
        /// <returns>4 if navigation is switched off, 3 otherwise.</returns>
        protected virtual int drawableLines()
        {
            if (!getSettings().NavigationEnabled)
            {
                return 4;
            }
            return 3;
        }
        /// <summary>
        /// Restore path: runs the normal initialization, then applies the snapshot's scroll
        /// position, extra values and chosen item. The cast throws if ssp is not this class's
        /// StatePersistenz, and a chosen key missing from map throws KeyNotFoundException.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            initializeScreen();

            StatePersistenz statePersistenz = (StatePersistenz)ssp;
            sil.ViewIndex = statePersistenz.ViewIndex;
            extParams = statePersistenz.Values;
            if (statePersistenz.ChosenItem != null)
            {
                sil.Current = new KeyValuePair<object, string>(this.map[statePersistenz.ChosenItem].key, this.map[statePersistenz.ChosenItem].value.ToString());
            }
        }

        public override void downPressEvent(object sender, EventArgs e)
        {
            sil.scrollDown();
        }
        public override void upPressEvent(object sender, EventArgs e)
        {
            sil.scrollUp();
        }
        /// <summary>
        /// Builds a snapshot of the current key, scroll position, screen key and passed-through
        /// values, then raises the leave event with the chosen key and that snapshot.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs e)
        {
            StatePersistenz statePersistenz = new StatePersistenz();
            statePersistenz.ChosenItem = sil.Current.Key;
            statePersistenz.ViewIndex = sil.ViewIndex;
            statePersistenz.ScreenKey = screenKey;
            statePersistenz.Values = extParams;

            ChosenMenuItemEventArgs sea = new ChosenMenuItemEventArgs();
            sea.ChosenItem = sil.Current.Key;
            sea.ScreenKey = screenKey;
            sea.StatePersistenz = statePersistenz;
            leaveScreenEvent(sea);
        }
        /// <summary>
        /// Every list entry was built from a map key, so the lookups resolve. Warning items get red
        /// description text and Normal items black.
        /// </summary>
        protected virtual void valueChanged(object sender, EventArgs e)
        {
            selectedMenuItems = map[sil.Current.Key];
            descriptionLabel.Text = map[sil.Current.Key].text;
            if (map[sil.Current.Key].itemStatus == MenuItemStatus.Warning)
            {
                descriptionLabel.SolidBrush = new SolidBrush(Color.Red);
            }
            else if (map[sil.Current.Key].itemStatus == MenuItemStatus.Normal)
            {
                descriptionLabel.SolidBrush = new SolidBrush(Color.Black);
            }
        }
    }
}
