/*
 * Shows a specification label beside a RotatingLabel for choosing one of a list of key/value
 * pairs, with caption and description text above. Subclasses fill values and the text fields
 * before initializeScreen and pick the data source through initDataSource. Up and down step the
 * label, each value change updates the arrows and description, and OK calls the finishScreen hook.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using System.Drawing;

using etray_analyze;

namespace etray_core.gui.screen
{
    public abstract class DefaultSelectableValueScreen : Screen
    {
        protected RotatingLabel rl;
        /// <summary>
        /// Must be filled before initializeScreen, because the data source is built from it there
        /// and its first entry's key becomes the starting selection.
        /// </summary>
        protected List<KeyValuePair<int, string>> values;

        protected abstract IDataSource initDataSource();

        protected string captionText = "";
        protected string specificationText = "";
        protected string descriptionText = "";

        protected DefaultSelectableValueScreen() { }

        public DefaultSelectableValueScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen) { }

        /// <summary>
        /// rl is only created in initializeScreen, so this must not be called before that.
        /// </summary>
        override public void focus()
        {
            rl.focusOn();
        }

        override public void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();

            CaptionLabel.Text = captionText;
            descriptionLabel.Text = descriptionText;


            TextLabel sl = new TextLabel();
            sl.Font = Screen.getSettings().getDefaultFont;
            sl.Text = specificationText;
            sl.Size = sl.GetPreferedSize();

            rl = new RotatingLabel(initDataSource());
            rl.Font = Screen.getSettings().getDefaultFont;
            rl.Size = rl.GetPreferedSize();

            FlowLayoutPanel flp = new FlowLayoutPanel();
            flp.Controls.Add(sl);
            flp.Controls.Add(rl);
            flp.processLayout();
            // Centers the panel horizontally; for example, a 320-wide display and a 100-wide panel
            // give x = 160 - 50 = 110.
            flp.Location = new System.Drawing.Point( 
                Screen.getSettings().DisplaySize.Width / 2 - flp.GetPreferedSize.Width / 2 , 
                Util.scaledHeight(150)
            );

            this.etrayScreen.Controls.Add(flp);

            // Down is enabled only if a previous value exists and up only if a next one does; if
            // getDescriptionText or currentValue throws, the description is cleared.
            rl.DataSource.valueChanged += (object sender, EventArgs ea) =>
            {
                getNavigationLabel().EnableDownLabel = rl.DataSource.hasPrev();
                getNavigationLabel().EnableUpLabel = rl.DataSource.hasNext();

                try
                {
                    descriptionLabel.Text = getDescriptionText(rl.DataSource.currentValue());
                }
                catch (Exception)
                {
                    descriptionLabel.Text = "";
                }
            };



            // A null or empty list skips setting a starting key.
            if (values != null && values.Count > 0)
            {
                rl.DataSource.setCurrentKey(values[0].Key);
            }
        }

        public override void upPressEvent(Object sender, EventArgs ea)
        {
            rl.nextValue();
        }
        public override void downPressEvent(Object sender, EventArgs ea)
        {
            rl.prevValue();
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            finishScreen();
        }

        /// <summary>
        /// Subclasses override this to show other text for the selected pair; by default it shows
        /// the pair's string.
        /// </summary>
        public virtual string getDescriptionText(KeyValuePair<int, string> currentSelected)
        {
            return currentSelected.Value;
        }

        public virtual void finishScreen() { }
    }
}
