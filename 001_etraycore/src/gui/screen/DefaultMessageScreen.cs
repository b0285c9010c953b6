/*
 * Message screen that shows one of four button layouts (OK, Cancel, OK with small Cancel, or none)
 * and turns the up, down and OK keys into choosing and confirming a button. initializeScreen must
 * run first. It creates the three image labels and places them near the bottom of the display. It
 * also builds one ring of buttons per layout, whose change handlers update label selection and
 * description text. enableNavigation then picks the active layout and, optionally, a preselected
 * button. Key events act on that layout's ring, and OK raises a leave event with Ok or Cancel
 * arguments. Subclasses supply button descriptions and process hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    public class DefaultMessageScreen : Screen, IMessageScreen
    {
        public enum Navigation
        {
            NONE,
            OK,
            CANCEL,
            OK_SMALL_CANCEL
        }
        public enum Button
        {
            NONE,
            CANCEL,
            OK,
            SMALL_CANCEL
        }

        /// <summary>
        /// initializeScreen writes this to the caption label, so subclasses set their own text
        /// before that call.
        /// </summary>
        protected string caption = "DefaultMessageScreen";

        protected SelectableImageLabel cancelLabel;
        protected SelectableImageLabel okLabel;
        protected SelectableImageLabel smallCancelLabel;

        /// <summary>
        /// One ring of selectable buttons per layout; NONE maps to null, and every key handler
        /// checks for that before use.
        /// </summary>
        protected Dictionary<Navigation, RingBuffer<Button>> navigation;
        /// <summary>
        /// Chooses the ring used by key handlers. The default is OK, but all labels stay hidden
        /// until enableNavigation is called.
        /// </summary>
        protected Navigation currentNavigation = Navigation.OK;

        public DefaultMessageScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        public override void focus()
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOff(); // no direct manual navigation icons
            CaptionLabel.Text = caption;

            // The labels are created here rather than in the constructor, so enableNavigation and
            // the key handlers must not run before initializeScreen.
            cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);

            navigation = new Dictionary<Navigation, RingBuffer<Button>>();
            // Ring order is small Cancel, then OK, with OK preselected.
            RingBuffer<Button> r = new RingBuffer<Button>(new Button[] { Button.SMALL_CANCEL, Button.OK });
            r.Current = Button.OK;
            // Current is assigned before this handler is attached, so the handler cannot fire
            // before the ring is stored in the dictionary it reads from.
            r.valueChanged += delegate(object sender, EventArgs ea)
            {
                okLabel.Selected = (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.OK);
                smallCancelLabel.Selected = (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL);

                descriptionLabel.Text = getButtonDescription(Navigation.OK_SMALL_CANCEL, navigation[Navigation.OK_SMALL_CANCEL].Current);
            };
            navigation.Add(Navigation.OK_SMALL_CANCEL, r);

            // The plain OK and Cancel layouts each hold a single button, so there is nothing else
            // to select in them.
            r = new RingBuffer<Button>(new Button[] { Button.OK });
            r.Current = Button.OK;
            r.valueChanged += delegate(object sender, EventArgs ea)
            {
                okLabel.Selected = (navigation[Navigation.OK].Current == Button.OK);

                descriptionLabel.Text = getButtonDescription(Navigation.OK, navigation[Navigation.OK].Current);
            };
            navigation.Add(Navigation.OK, r);

            r = new RingBuffer<Button>(new Button[] { Button.CANCEL });
            r.Current = Button.CANCEL;
            r.valueChanged += delegate(object sender, EventArgs ea)
            {
                cancelLabel.Selected = (navigation[Navigation.CANCEL].Current == Button.CANCEL);

                descriptionLabel.Text = getButtonDescription(Navigation.CANCEL, navigation[Navigation.CANCEL].Current);
            };
            navigation.Add(Navigation.CANCEL, r);

            // A null entry makes the key handlers ignore input while no buttons are shown.
            navigation.Add(Navigation.NONE, null);

            // Cancel is centred horizontally, with its bottom edge a scaled 50 above the display
            // bottom. OK takes the same spot, because enableNavigation never shows both at once.
            cancelLabel.Location = new Point((getSettings().DisplaySize.Width / 2) - (cancelLabel.Size.Width / 2), getSettings().DisplaySize.Height - Util.scaledHeight(50) - cancelLabel.Size.Height);
            cancelLabel.Visible = false;
            okLabel.Location = cancelLabel.Location;
            okLabel.Visible = false;
            smallCancelLabel.Visible = false;
            // Small Cancel sits right of OK with a scaled gap of 10 and the same bottom alignment.
            smallCancelLabel.Location = new Point(okLabel.Location.X + okLabel.Size.Width + Util.scaledWidth(10), getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallCancelLabel.Size.Height);
            etrayScreen.Controls.Add(cancelLabel);
            etrayScreen.Controls.Add(okLabel);
            etrayScreen.Controls.Add(smallCancelLabel);
        }

        /// <summary>
        /// Subclasses override this to describe the selected button in the description label; this
        /// base gives no text.
        /// </summary>
        public virtual String getButtonDescription(Navigation nav, Button button)
        {
            return "";
        }

        /// <summary>
        /// Shows only the labels of the chosen layout and makes it the target of key handling; the
        /// selected button is written into that layout's ring.
        /// </summary>
        public void enableNavigation(Navigation navigation, Button selected)
        {
            switch (navigation)
            {
                case Navigation.OK:
                    okLabel.Visible = true;
                    cancelLabel.Visible = false;
                    smallCancelLabel.Visible = false;
                    break;
                case Navigation.CANCEL:
                    okLabel.Visible = false;
                    cancelLabel.Visible = true;
                    smallCancelLabel.Visible = false;
                    break;
                case Navigation.OK_SMALL_CANCEL:
                    okLabel.Visible = true;
                    cancelLabel.Visible = false;
                    smallCancelLabel.Visible = true;
                    break;
                case Navigation.NONE:
                    okLabel.Visible = false;
                    cancelLabel.Visible = false;
                    smallCancelLabel.Visible = false;
                    break;
            }

            // Passing NONE keeps the ring's current button, and the NONE layout has no ring to
            // write to.
            if (selected != Button.NONE)
            {
                if (this.navigation[navigation] != null)
                {
                    this.navigation[navigation].Current = selected;
                }
            }
            currentNavigation = navigation;
        }

        /// <summary>
        /// Down steps back in the active ring and up steps forward; with the NONE layout both keys
        /// do nothing.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (navigation[currentNavigation] != null)
            {
                navigation[currentNavigation].prev();
            }
        }
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (navigation[currentNavigation] != null)
            {
                navigation[currentNavigation].next();
            }
        }
        /// <summary>
        /// Confirms the active ring's current button: either cancel button leaves with
        /// CancelScreenEventArgs, OK leaves with OkScreenEventArgs, and the NONE layout does
        /// nothing.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (navigation[currentNavigation] == null)
            {
                return;
            }

            switch (navigation[currentNavigation].Current)
            {
                case Button.CANCEL:
                case Button.SMALL_CANCEL:
                    ScreenEventArgs sea = new ScreenEventArgs();

                    // CancelScreenEventArgs
                    leaveScreenEvent(new CancelScreenEventArgs());
                    break;
                case Button.OK:
                    // OkScreenEventArgs
                    leaveScreenEvent(new OkScreenEventArgs());
                    break;
            }
        }

        /// <summary>
        /// Control.Invoke runs the text update on the thread that owns the label and waits for it,
        /// so these setters may be called from other threads.
        /// </summary>
        public virtual void setTlInformation(string text)
        {
            InformationLabel.Invoke(new UpdateTextCallback(InformationLabel.setText), text);
        }
        public virtual void setTlInformationSecond(string text)
        {
            InformationSecondLabel.Invoke(new UpdateTextCallback(InformationSecondLabel.setText), text);
        }

        /// <summary>
        /// Empty hooks that subclasses override to react when a process finishes or fails.
        /// </summary>
        public virtual void processFinish()
        {
        }
        public virtual void processError()
        {
        }
    }
}
