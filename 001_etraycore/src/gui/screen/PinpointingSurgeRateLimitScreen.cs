/*
 * Lets the user set an upper or lower surge rate limit, as picked by the boundary in the screen
 * state. The list works in tenths: focus() turns the stored rate into an integer key, and
 * finishScreen() turns the chosen key back into a rate with one decimal. initializeScreen(sea)
 * must run first, since it sets the setting that focus() and finishScreen() use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class PinpointingSurgeRateLimitScreen : DefaultLinearSelectableValueScreen
    {
        protected SurgeRateSetting setting;
        private SurgeRateLimitBoundary boundary;
        public readonly static string SURGE_RATE_LIMIT_BOUNDARY = "SurgeRateLimitBoundary"; //upper or lower


        public PinpointingSurgeRateLimitScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.PinpointingSurgeRateLimitScreen, size, etrayScreen)
        {
            values = new List<KeyValuePair<int, string>>();
        }

        public override void focus()
        {
            // Convert.ToInt32 rounds to the nearest integer, so a rate of 2.5 becomes key 25.
            rl.DataSource.setCurrentKey(Convert.ToInt32(setting.SurgeRate*10));
            rl.focusOn();
        }

        protected override IDataSource initDataSource()
        {
            return new SurgeRateLimitDataSource();
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            ScreenKeyValueMap sm = ((ScreenKeyValueMap)sea);
            boundary = (SurgeRateLimitBoundary)sm.Value(SURGE_RATE_LIMIT_BOUNDARY);

            SurgeRateTextSource srts = SurgeRateTextSourceFactory.CreateTextSource(boundary);
            CaptionLabel.Text = srts.CaptionLabelText;
            setting = SurgeRateSettingsStorageFactory.CreateSurgeRateSetting(boundary);
        }

        public override void finishScreen()
        {
            // Dividing by 10.0 keeps the fraction: key 25 gives 2.5, where integer division would
            // give 2.
            setting.SurgeRate = Math.Round(Convert.ToDouble(rl.Current.Key / 10.0), 1);
            leaveScreenEvent(new PinpointingSurgeRateLimitEventArgs(boundary));
        }
    }
    public class PinpointingSurgeRateLimitEventArgs : ScreenEventArgs
    {
        public SurgeRateLimitBoundary Boundary { get; set; }

        public PinpointingSurgeRateLimitEventArgs(SurgeRateLimitBoundary boundary)
        {
            this.Boundary = boundary;
        }
    }
}
