using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    /// <summary>
    /// The main menu. Its entries come from MainNavigation: a group opens a submenu of its
    /// measurements, a measurement leaves the screen with a ChosenMenuItemEventArgs naming the
    /// Button, and the ViewController starts that measurement. The root level ends with the
    /// settings entry, a submenu with a return entry.
    /// </summary>
    public class MainScreen : DefaultScrollingMenuScreen
    {
        /// <summary>
        /// What the user chose; ViewController.processEvent switches on it.
        /// </summary>
        public enum Button
        {
            Hipot,
            Sheathtest,
            Sectionalizing,
            Locate,
            ICE,
            Thumping,
            Sheathfault,
            Burning,
            TDR,
            Automatic,
            BurnARM,
            Settings
        }

        /// <summary>
        /// State key: when true, the screen checks the safety circuit once the hardware reports it
        /// and warns about an F-Ohm failure. The ViewController sets it for the first main screen
        /// after start.
        /// </summary>
        public const string KEY_CHECK_FOHM = "key.check.fohm";

        /// <summary>
        /// Holding OK this long on the main menu asks for the expert mode login.
        /// </summary>
        private const long EXPERT_MODE_PRESS_TICKS = 3 * TimeSpan.TicksPerSecond;

        /// <summary>
        /// Leaves the main screen for the settings login, to switch the unit into expert mode.
        /// </summary>
        public class EnableExpertMode : ScreenEventArgs
        {
        }

        /// <summary>
        /// Leaves for the firmware update screen; the update screen sends it when the bootloader
        /// step is done.
        /// </summary>
        public class FirmwareUpdate : ScreenEventArgs
        {
        }

        /// <summary>
        /// Carries the chosen Button.
        /// </summary>
        public new class ChosenMenuItemEventArgs : DefaultScrollingMenuScreen.ChosenMenuItemEventArgs
        {
        }

        /// <summary>
        /// Placeholder key of the return entry of a submenu.
        /// </summary>
        private enum SubmenuItem { Return }

        private MainNavigation mainNavigation;
        private MainNavigation.GroupPoint currentGroup;
        private bool checkFOhm = false;
        private long okPressedAt = -1;

        public MainScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.Main, size, etrayScreen)
        {
            mainNavigation = new MainNavigation();
            currentGroup = mainNavigation.getRoot();
        }

        public override void initializeScreen()
        {
            buildMenuItems();
            base.initializeScreen();
            // The list starts below the caption.
            sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));
            CaptionLabel.SolidBrush = new SolidBrush(Color.Black);
            CaptionLabel.Text = (currentGroup == mainNavigation.getRoot())
                ? Screen.getMessage("MainScreen.Caption")
                : Screen.getMessage(currentGroup.getTranslationKey());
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
        /// Takes the start-up request to check the F-Ohm state (a ScreenKeyValueMap) or the menu
        /// position stored when a measurement was chosen.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            if (ssp is ScreenKeyValueMap)
            {
                object check = ((ScreenKeyValueMap) ssp).Value(KEY_CHECK_FOHM);
                checkFOhm = (check is bool) && (bool) check;
                initializeScreen();
                return;
            }

            StatePersistenz statePersistenz = ssp as StatePersistenz;
            if (statePersistenz != null && statePersistenz.ChosenItem is Button)
            {
                // The chosen measurement lies in some group; reopen that group so the user comes
                // back to where he left.
                MainNavigation.GroupPoint group = findGroupOf((Button) statePersistenz.ChosenItem, mainNavigation.getRoot());
                if (group != null)
                {
                    currentGroup = group;
                }
                initializeScreen();
                if (map.ContainsKey(statePersistenz.ChosenItem))
                {
                    sil.ViewIndex = statePersistenz.ViewIndex;
                    sil.Current = new KeyValuePair<object, string>(statePersistenz.ChosenItem, map[statePersistenz.ChosenItem].value.ToString());
                }
                return;
            }

            initializeScreen();
        }

        public override void update()
        {
            if (!checkFOhm)
            {
                return;
            }

            HardwareController hw = HardwareControllerSingleton.getInstance();
            if (hw.SafetyCircit == null || hw.SafetyCircit.Safety == Const.Security.SC_UNKNOWN)
            {
                return;
            }

            // Checked once per start: the first known state decides. The warning takes the
            // caption's place until the user opens another menu level.
            checkFOhm = false;
            if (hw.SafetyCircit.Safety == Const.Security.SC_FOHM)
            {
                CaptionLabel.SolidBrush = new SolidBrush(Color.Red);
                CaptionLabel.Text = Screen.getMessage("Warning.FOhm.Fail.First");
            }
        }

        /// <summary>
        /// A held key repeats the press; only the first one starts the long-press time.
        /// </summary>
        public override void okPressEvent(object sender, EventArgs e)
        {
            if (okPressedAt < 0)
            {
                okPressedAt = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// A long press in quick step mode asks for the expert login. Otherwise a group opens its
        /// submenu, the return entry goes up one level, and a measurement or the settings entry
        /// leaves the screen.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs e)
        {
            bool longPress = okPressedAt >= 0 && (DateTime.Now.Ticks - okPressedAt) >= EXPERT_MODE_PRESS_TICKS;
            okPressedAt = -1;

            if (longPress && getSettings().CurrentUnitMode == Settings.UnitMode.QuickStep)
            {
                leaveScreenEvent(new EnableExpertMode());
                return;
            }

            object chosen = sil.Current.Key;

            if (chosen is MainNavigation.GroupPoint)
            {
                openGroup((MainNavigation.GroupPoint) chosen);
                return;
            }

            if (chosen is SubmenuItem)
            {
                openGroup(currentGroup.Parent != null ? currentGroup.Parent : mainNavigation.getRoot());
                return;
            }

            StatePersistenz statePersistenz = new StatePersistenz();
            statePersistenz.ChosenItem = chosen;
            statePersistenz.ViewIndex = sil.ViewIndex;
            statePersistenz.ScreenKey = screenKey;
            statePersistenz.Values = extParams;

            ChosenMenuItemEventArgs sea = new ChosenMenuItemEventArgs();
            sea.ChosenItem = chosen;
            sea.ScreenKey = screenKey;
            sea.StatePersistenz = statePersistenz;
            leaveScreenEvent(sea);
        }

        private void openGroup(MainNavigation.GroupPoint group)
        {
            currentGroup = group;
            sil.Dispose();
            // initializeScreen clears the controls and builds the list of the new level.
            initializeScreen();
            restoreSharedLabels();
        }

        /// <summary>
        /// Screen creates some labels once and adds them to the window only then; clearing the
        /// controls for the next menu level removed them, so they are put back.
        /// </summary>
        private void restoreSharedLabels()
        {
            List<Control> labels = new List<Control>();
            labels.Add(CaptionLabel);
            labels.Add(getLowBatterySymbol());
            // The ViewController writes the service readout into this label on every tick.
            if (getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
            {
                labels.Add(getLowBatteryTxtLabel());
            }
            foreach (Control label in labels)
            {
                if (!etrayScreen.Controls.Contains(label))
                {
                    etrayScreen.Controls.Add(label);
                    label.BringToFront();
                }
            }
        }

        /// <summary>
        /// One entry per menu point of the current level; the root adds the settings, a submenu
        /// the way back.
        /// </summary>
        private void buildMenuItems()
        {
            menuItems = new List<MenuItem>();
            selectedMenuItems = null;

            foreach (MainNavigation.MenuPoint point in mainNavigation.getNavigation(currentGroup))
            {
                if (point is MainNavigation.SinglePoint)
                {
                    Button button;
                    if (!toButton(((MainNavigation.SinglePoint) point).Measurement, out button))
                    {
                        continue;
                    }
                    menuItems.Add(new MenuItem()
                    {
                        key = button,
                        value = Screen.getMessage(point.getTranslationKey()),
                        text = Screen.getMessage(point.getTranslationKey() + ".Description")
                    });
                }
                else
                {
                    menuItems.Add(new MenuItem()
                    {
                        key = point,
                        value = Screen.getMessage(point.getTranslationKey()),
                        text = Screen.getMessage(point.getTranslationKey() + ".Description")
                    });
                }
            }

            if (currentGroup == mainNavigation.getRoot())
            {
                menuItems.Add(new MenuItem()
                {
                    key = Button.Settings,
                    value = Screen.getMessage("MainScreen.Settings"),
                    text = Screen.getMessage("MainScreen.Settings.Description")
                });
            }
            else
            {
                menuItems.Add(new MenuItem()
                {
                    key = SubmenuItem.Return,
                    value = Screen.getMessage("General.Return"),
                    text = Screen.getMessage("General.Return.Description")
                });
            }
        }

        /// <summary>
        /// The group whose shown level holds the button, searched depth first; null if none does.
        /// </summary>
        private MainNavigation.GroupPoint findGroupOf(Button button, MainNavigation.GroupPoint group)
        {
            foreach (MainNavigation.MenuPoint point in mainNavigation.getNavigation(group))
            {
                Button b;
                if (point is MainNavigation.SinglePoint && toButton(((MainNavigation.SinglePoint) point).Measurement, out b) && b == button)
                {
                    return group;
                }
            }
            foreach (MainNavigation.MenuPoint point in mainNavigation.getNavigation(group))
            {
                if (point is MainNavigation.GroupPoint)
                {
                    MainNavigation.GroupPoint found = findGroupOf(button, (MainNavigation.GroupPoint) point);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Decay has no measurement screen, so it has no button.
        /// </summary>
        private static bool toButton(MainNavigation.Measurement measurement, out Button button)
        {
            switch (measurement)
            {
                case MainNavigation.Measurement.Hipot:          button = Button.Hipot;          return true;
                case MainNavigation.Measurement.Sheathtest:     button = Button.Sheathtest;     return true;
                case MainNavigation.Measurement.Sectionalizing: button = Button.Sectionalizing; return true;
                case MainNavigation.Measurement.Locate:         button = Button.Locate;         return true;
                case MainNavigation.Measurement.ICE:            button = Button.ICE;            return true;
                case MainNavigation.Measurement.Thumping:       button = Button.Thumping;       return true;
                case MainNavigation.Measurement.Sheathfault:    button = Button.Sheathfault;    return true;
                case MainNavigation.Measurement.Burning:        button = Button.Burning;        return true;
                case MainNavigation.Measurement.TDR:            button = Button.TDR;            return true;
                case MainNavigation.Measurement.Automatic:      button = Button.Automatic;      return true;
                case MainNavigation.Measurement.BurnARM:        button = Button.BurnARM;        return true;
                default:                                        button = Button.Hipot;          return false;
            }
        }
    }
}
