/*
 * Lets the user pick a hipot test time from a rotating list built from the times allowed for the
 * default run mode, where key 0 is the default hold-charge entry. A choice persisted earlier is
 * read back when the screen is initialised with state and is made current on focus. Finishing
 * stores the chosen key under SELECTEDTESTTIME and hands it on through the leave event.
 */
using System.Drawing;
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen
{

    /**
     * <summary>The screen where the user can select the hipot testtime.</summary>
     */
    class HipotSelectTesttimeScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Key under which the chosen time is written in finishScreen and read back in
        /// initializeScreen(ScreenStatePersistenz).
        /// </summary>
        public static readonly String SELECTEDTESTTIME = "selectedTesttime";
        
        /// <summary>
        /// Key of the chosen list entry; it is 0 until a persisted value is restored.
        /// </summary>
        protected int selectedTestTime;

        /**
         * <summary>Create HipotSelectTesttimeScreen.</summary>
         * <param name="size">provide the screen size as a Size</param>
         * <param name="etrayScreen">the window handle <c>etray.EtrayScreen</c></param>
         */
        public HipotSelectTesttimeScreen(Size size, EtrayScreen etrayScreen) :
            base(ScreenKey.HipotSelectTesttimeScreen, size, etrayScreen)
        {
            captionText = Screen.getMessage("Hipot.SelectTesttime.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("Hipot.SelectTesttime.Identifier"));
            descriptionText = Screen.getMessage("Hipot.SelectTesttime.Description");
        }

        public HipotSelectTesttimeScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
        {
        }

        public override void focus()
        {
            // On each value change the description is rewritten: key 0 gets the off text, and any
            // other key gets the minutes text filled with that key.
            rl.DataSource.valueChanged += delegate {

                KeyValuePair<int, string> current = this.rl.Current;
                if (current.Key == 0) {
                    descriptionLabel.Text =
                        Screen.getMessage(
                                ("Hipot.SelectTestime.Off.Description"));
                } else {
                    descriptionLabel.Text =
                        String.Format(
                                Screen.getMessage(
                                        ("Hipot.SelectTesttime.Min.Description")),
                                        this.rl.Current.Key);
                }
            };

            // Restores the time read in initializeScreen(ScreenStatePersistenz) before focus moves
            // to the list.
            rl.DataSource.setCurrentKey(selectedTestTime);
            rl.focusOn();
        }

        public override void initializeScreen()
        {
            // A new list is created on each call, so entries from an earlier initialisation do not
            // accumulate.
            values = new List<KeyValuePair<int, string>>();

            int[] selectableTestTimes = Const.SelectableTestTimeFactory.createSelectableTestTimes(SettingsSingleton.getInstance().DefaultRunMode);

            foreach(int t in selectableTestTimes) {

                // Nonzero times get the minutes label, so 5 becomes the "Min" message formatted
                // with 5. Time 0 gets the default description filled with the hold-charge default
                // seconds.
                if(t != 0) {
                    values.Add(new KeyValuePair<int, string>(t, 
                                String.Format(Screen.getMessage("Hipot.SelectTestime.Min"), t)));
                }
                else {
                    values.Add(new KeyValuePair<int, string>(t,
                               String.Format(Screen.getMessage("Hipot.SelectTestTime.Default.Description"), 
                               Const.HIPOT_TEST_TIME_HOLD_CHARGE_DEFAULT_SECONDS)));
                }
            }  
          
            base.initializeScreen();
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            // This is a plain cast, so state of another type throws InvalidCastException, while
            // null passes through and is handled below.
            ScreenKeyValueMap persistedValues = (ScreenKeyValueMap)sea;

            // Reset first, so a null map or a missing SELECTEDTESTTIME entry leaves key 0
            // selected.
            selectedTestTime = 0;

            if(persistedValues != null) {

                if(persistedValues.ContainsKey(SELECTEDTESTTIME)) {
                    selectedTestTime = (int)persistedValues.Value(SELECTEDTESTTIME);
                }
            }
        }

        /**
         * <summary>Closes the screen. There is nothing todo in this Screen exept set
         * the selected test time value in the ScreenStatePersistenz object and make the
         * state available for the next Screen.</summary>
         */
        public override void finishScreen()
        {
            // Read from the list at finish time, so the entry shown last wins over any restored
            // value.
            selectedTestTime = rl.Current.Key;
            ScreenKeyValueMap keyValues = new ScreenKeyValueMap();

            keyValues.Add(SELECTEDTESTTIME, selectedTestTime);
            keyValues.ScreenKey = screenKey;

            ScreenEventArgs sea = new ScreenEventArgs();
            sea.StatePersistenz = keyValues;
            leaveScreenEvent(sea);
        }     
    }
}
