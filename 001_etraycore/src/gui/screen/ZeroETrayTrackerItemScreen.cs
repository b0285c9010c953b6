/*
 * Asks whether to reset one tracking counter to zero and does so on Yes. The counter key arrives
 * through the screen's persistence map, and the rotating choice defaults to No. finishScreen
 * writes and stores 0 only when Yes is chosen, then leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class ZeroETrayTrackerItemScreen : DefaultRotatingSelectableValueScreen
    {
        private string etrayTrackerItemKey;

        public ZeroETrayTrackerItemScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ZeroETrayTrackerItemScreen, size, etrayScreen)
        {
            specificationText = "Value:";
            this.values = new List<KeyValuePair<int, string>>();
            this.values.Add(new KeyValuePair<int, string>(0, "No"));
            this.values.Add(new KeyValuePair<int, string>(1, "Yes"));

        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            ScreenKeyValueMap map = sea as ScreenKeyValueMap;
            // The persistence object must be a ScreenKeyValueMap holding the counter key under
            // this screen's key.
            etrayTrackerItemKey = (string)map.Value(screenKey);
            String etrayTrackerItemDesc = getETrayTrackerItemMeaning(etrayTrackerItemKey);
            captionText = "Zero " + etrayTrackerItemDesc + " counter?";
            this.CaptionLabel.Text = this.captionText;
        }

        private String getETrayTrackerItemMeaning(String etrayTrackerItemKey)
        {
            // Only "can.cmd.releaseshoot" has a description; any other key gives an empty one, so
            // the caption reads "Zero  counter?".
            switch (etrayTrackerItemKey)
            {
                case "can.cmd.releaseshoot":
                    return "Number of shots released";
                default:
                    return String.Empty;
            }
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += new EventHandler<EventArgs>((sender, ea) =>
            {
                this.descriptionLabel.Text = rl.Current.Key == 1 ? "Zero audit counter" : "Leave audit counter as-is";
            });
            // Starting on key 0 makes No the default, so confirming immediately leaves the counter
            // unchanged.
            rl.DataSource.setCurrentKey(0);
            rl.focusOn();
        }

        public override void finishScreen()
        {
            // Compares the displayed text, so it depends on the "Yes" entry added in the
            // constructor.
            if (rl.Current.Value == "Yes")
            {
                ETrayTrackerSingleton.getInstance().setValue(etrayTrackerItemKey, 0);
                ETrayTrackerSingleton.getInstance().store();
            }
            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
