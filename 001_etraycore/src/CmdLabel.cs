/*
 * Builds a row of three image labels (down, ok, up) and turns touch presses, key events and Enter
 * into upClick, downClick, okClick and cancelClick events for its owner. The constructor only sets
 * the background. initialize() must run next, because it creates the labels, the field-to-label
 * map and the layout that the other members use. A LinearBuffer holds which field is current.
 * Without touch input the current label is drawn selected and selectionChanged is raised; with
 * touch input each label marks itself on press and fires its click on release. setProperties shows
 * or hides the labels and the panel from a bit mask.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core
{
    public class CmdLabel: Panel
    {
        public event EventHandler <EventArgs> upClick;
        public event EventHandler <EventArgs> downClick;
        public event EventHandler <EventArgs>  okClick;
        public event EventHandler <EventArgs>  cancelClick;
        public event EventHandler <SelectionChangedEventArgs> selectionChanged;
        /// <summary>
        /// Cancel has no label and is in neither the fields buffer nor map, so cancelClick is
        /// raised only when processEnter finds Cancel current or cancelClickEvent is called
        /// directly.
        /// </summary>
        public enum Field {Down, Ok, Cancel, Up};
        /// <summary>
        /// Each flag read by setProperties is a distinct power of two, so they can be or-ed
        /// together, e.g. VISIBLE | ENABLE_OK = 3.
        /// </summary>
        public static int VISIBLE = 1;
        public static int ENABLE_OK = 2;
        public static int ENABLE_UP = 4;
        public static int ENABLE_DOWN = 8;
        /// <summary>
        /// Holds the fields in left-to-right order Down, Ok, Up; markField, processEnter and
        /// selectionChangedEvent all read its Current.
        /// </summary>
        private LinearBuffer <Field> fields = new LinearBuffer<Field>(new Field [] { Field.Down, Field.Ok, Field.Up});
        private SelectableImageLabel upLabel;
        private SelectableImageLabel downLabel;
        private SelectableImageLabel okLabel;
        /// <summary>
        /// Filled in initialize() with entries for Down, Ok and Up only; markField looks the
        /// current field up here.
        /// </summary>
        private Dictionary <Field, SelectableImageLabel> map;
		
		// Konstruktor
        public CmdLabel()
		{
          this.BackColor = Color.White;
        }

        public void initialize()
        {
            Settings unitSettings = SettingsSingleton.getInstance();

            map = new Dictionary <Field,SelectableImageLabel>();

            downLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.DOWN);
            downLabel.ScaleFactor = unitSettings.GraphicScale.Width;
            downLabel.Location = new Point (0,0);
            map.Add(Field.Down, downLabel);

            okLabel = SelectImageLabelFactory.createImageLabel (SelectImageLabelFactory.Key.OK);
            okLabel.ScaleFactor = unitSettings.GraphicScale.Width;
            // The labels sit side by side with a gap of Util.scaledWidth(10). With labels 40 wide
            // and a gap of 10, ok starts at x = 50 and up at x = 100.
            okLabel.Location = new Point (downLabel.Size.Width + Util.scaledWidth(10), 0);
            map.Add(Field.Ok, okLabel);

            upLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.UP);
            upLabel.ScaleFactor = unitSettings.GraphicScale.Width;
            upLabel.Location = new Point (downLabel.Size.Width + okLabel.Size.Width + Util.scaledWidth(10) * 2, 0);
            map.Add(Field.Up, upLabel);

            // The width is the three label widths plus two gaps (140 in the example above), and
            // the height is taken from the down label.
            Size = new Size (downLabel.Size.Width + Util.scaledWidth(10) + okLabel.Size.Width + Util.scaledWidth(10) + upLabel.Size.Width, downLabel.Size.Height);           

            // A press only highlights the label, and the release clears it and raises the matching
            // click, so the action fires on lift.
            if (SettingsSingleton.getInstance().TouchScreen)
            {
                okLabel.clickDown += (object sender, EventArgs e) => 
                { 
                    okLabel.Selected = true; 
                };
                
                downLabel.clickDown += (object sender, EventArgs e) => 
                { 
                    downLabel.Selected = true; 
                };
                
                upLabel.clickDown += (object sender, EventArgs e) => 
                { 
                    upLabel.Selected = true;
                };

                okLabel.clickUp += (object sender, EventArgs e) => 
                { 
                    okLabel.Selected = false;
                    this.okClickEvent();
                };
                
                upLabel.clickUp += (object sender, EventArgs e) => 
                { 
                    upLabel.Selected = false;
                    this.upClickEvent();
                };
                
                downLabel.clickUp += (object sender, EventArgs e) => 
                { 
                    downLabel.Selected = false;
                    this.downClickEvent();
                };
            }

            Controls.Add(downLabel);            
            Controls.Add(okLabel);
            Controls.Add(upLabel);
            
            unmarkFields();
            
            // Without touch input the Ok field starts current and highlighted, and markField
            // raises selectionChanged once.
            if (!SettingsSingleton.getInstance().TouchScreen)
            { // normaler Startzustand, falls keine Touch-Eingabe stattfindet 
                this.fields.Current = Field.Ok;
                this.markField();
            }
        }

        /// <summary>
        /// Setting this moves the current field and, outside touch mode, highlights its label and
        /// raises selectionChanged; map must already exist, so initialize() has to run first.
        /// </summary>
        public Field Current{
            get { return fields.Current; }
            set {
                fields.Current = value;
                markField();
            }
        }

        /// <summary>
        /// Raises downClick only when the args' runtime type is exactly KeyDownEventArgs, because
        /// GetType() does not match derived types. While Ok is current and the down label is
        /// hidden, the key is ignored.
        /// </summary>
        public void processLeft (EventArgs ea)
        {
            if (this.fields.Current == Field.Ok && !downLabel.Visible)
            {
                return;
            }

            if (ea.GetType() == typeof (KeyDownEventArgs))
            {
                this.downClickEvent();
            }
        }

        public void processRight (EventArgs ea)
        {
            if (this.fields.Current == Field.Ok && !upLabel.Visible)
            {
                return;
            }

            // As in processLeft, an exact KeyDownEventArgs raises the event, here upClick.
            if (ea.GetType() == typeof (KeyDownEventArgs)) {				
              this.upClickEvent();
			}
        }

        /// <summary>
        /// Unlike processLeft and processRight, this ignores KeyDownEventArgs and acts on any other
        /// args type by raising the click of whichever field is current.
        /// </summary>
        public void processEnter (EventArgs ea)
        {
            if (ea.GetType() == typeof (KeyDownEventArgs))
            {
                return;
            }
                
            switch (fields.Current) {
                case Field.Down:
                    this.downClickEvent();
                    break;
                case Field.Ok:
                    this.okClickEvent();
                    break;
                case Field.Cancel:
                    this.cancelClickEvent();
                    break;
                case Field.Up:
                    this.upClickEvent();
                    break;
                default:
                    break;
            }        
        }

        /// <summary>
        /// These properties show or hide a label through Visible, and a hidden label also makes
        /// processLeft or processRight ignore its key while Ok is current.
        /// </summary>
        public bool EnableUpLabel {
            get { return upLabel.Visible;}
            set { upLabel.Visible = value; }
        }

        public bool EnableDownLabel {
            get { return downLabel.Visible;}
            set { downLabel.Visible = value; }
        }

        public bool EnableOkLabel {
            get { return okLabel.Visible;}
            set { okLabel.Visible = value; }
        }
            
        // private Methoden
        private void markField ()
        { 
            // Sets only the current label selected and leaves the others unchanged; initialize()
            // clears them all with unmarkFields before the first call.
            if (!SettingsSingleton.getInstance().TouchScreen)
            {    
                SelectableImageLabel lab = map [this.fields.Current];
			    lab.Selected = true;
                this.selectionChangedEvent();
            }
        }

        private void unmarkFields ()
        {
			foreach (SelectableImageLabel lab in map.Values)
			{
				lab.Selected = false;
			}
        }

        // Ereignis-Methoden
        public void upClickEvent ()
        {
            // Each raise method checks for subscribers first, so nothing happens when none are
            // attached; the sender is this panel with empty EventArgs.
            if (this.upClick != null)
            {
                upClick (this, new EventArgs ());
            }
        }

        public void downClickEvent ()
        {
            if (this.downClick != null)
            {
                downClick (this, new EventArgs ());
            }
        }

        public void okClickEvent ()
        {
            if (this.okClick != null)
            {
                EventArgs ea = new EventArgs ();
                okClick (this, ea);
            }
        }

        public void cancelClickEvent ()
        {
            if (this.cancelClick != null)
            {
                EventArgs ea = new EventArgs ();
                cancelClick(this, ea);
            }
        }
        
        /// <summary>
        /// Each flag is tested on its own. For example, flags = 11 (VISIBLE, ENABLE_OK,
        /// ENABLE_DOWN) shows ok and down, hides up and makes the panel visible, while flags = 0
        /// hides everything.
        /// </summary>
        public void setProperties (int flags) 
        {
            EnableOkLabel = (flags & ENABLE_OK) == ENABLE_OK;
            EnableUpLabel = (flags & ENABLE_UP) == ENABLE_UP;
            EnableDownLabel = (flags & ENABLE_DOWN) == ENABLE_DOWN;
            this.Visible = (flags & VISIBLE) == VISIBLE;
        }

        public void selectionChangedEvent()
        {
            if (this.selectionChanged != null)
            {
                SelectionChangedEventArgs ea = new SelectionChangedEventArgs();
                // The args carry the field that is current at the moment of the call.
                ea.SelectedField = this.fields.Current; 
                selectionChanged(this, ea);
            }
        }		
	}
     
}
