/*
 * Lets the user pick a month, day and year with the up and down keys and writes them into the
 * device's local clock. initializeScreen builds three rotating labels in a centred row and hooks
 * two handlers on the fields cursor. focus then loads today's date and puts the cursor on the
 * month. Up and down rotate the label under the cursor and keep the day within the month's length.
 * OK steps month, day, year, and OK on the year calls finishSetupDate. initializeScreen must run
 * before focus, which uses the labels it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using etray_core.gui;

namespace etray_core.gui.screen
{
    class SetupDateScreen : Screen
    {
        /// <summary>
        /// Order of the editable fields; the LinearBuffer below lists the same three values, so OK
        /// steps month, day, year.
        /// </summary>
        private enum Field
        {
            Month = 0,
            Day,
            Year
        };
        private RotatingLabel day, month, year;

        /// <summary>
        /// Returned by possibleSwitchOff; finishSetupDate sets it false and only initializeScreen
        /// sets it back to true.
        /// </summary>
        private bool canSwitchOff = true;

        /// <summary>
        /// Cursor over the editable fields: okReleaseEvent advances it with next(), and the
        /// valueChanged handlers read its Current to move focus and the description text.
        /// </summary>
        private LinearBuffer<Field> fields = new LinearBuffer<Field>(new Field[] { Field.Month, Field.Day, Field.Year });

        public SetupDateScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SetupDate, size, etrayScreen)
        {

        }

        public override void focus()
        {
            // Seeds the labels from the current local time, replacing the placeholder keys set in
            // initializeScreen, so the screen opens on today's date.
            InteropServicesWrapper.SystemTime st = new InteropServicesWrapper.SystemTime();
            InteropServicesWrapper.GetLocalTime(ref st);


            day.DataSource.setCurrentKey(st.Day);
            month.DataSource.setCurrentKey(st.Month);
            year.DataSource.setCurrentKey(st.Year);

            // Every visit starts on the first field, whichever field was current when the screen
            // was last left.
            fields.Current = Field.Month;
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();

            Settings settings = Screen.getSettings();

            FlowLayoutPanel fp;
            fp = new FlowLayoutPanel();
            day = Util.createDayLabel();
            month = Util.createMonthLabel();
            year = Util.createYearLabel();

            TextLabel delimiter1 = new TextLabel();
            TextLabel delimiter2 = new TextLabel();

            month.Font = settings.getDefaultFont; 
            // Each label is sized for its widest text (two digits, four for the year), so the row
            // keeps the same width as the values rotate.
            month.Size = month.GetPreferedSize("00"); 
            month.DataSource.setCurrentKey(1);

            delimiter1.Font = settings.getDefaultFont;
            delimiter1.Size = new Size(delimiter1.GetPreferedSize("/").Width, month.Size.Height);
            delimiter1.Text = "/";

            day.Font = settings.getDefaultFont; 
            day.Size = day.GetPreferedSize("00"); 
            day.DataSource.setCurrentKey(0);

            delimiter2.Font = settings.getDefaultFont;
            delimiter2.Size = new Size(delimiter2.GetPreferedSize("/").Width, month.Size.Height);
            delimiter2.Text = "/";

            year.Font = settings.getDefaultFont;
            year.Size = year.GetPreferedSize("0000");
            year.DataSource.setCurrentKey(0);

            fp.Controls.Add(month);
            fp.Controls.Add(delimiter1);
            fp.Controls.Add(day);
            fp.Controls.Add(delimiter2);
            fp.Controls.Add(year);
            fp.processLayout();
            // Centres the row horizontally, e.g. a display 480 wide and a row 200 wide give x =
            // 240 - 100 = 140.
            fp.Location = new Point(settings.DisplaySize.Width / 2 - (fp.GetPreferedSize).Width / 2, Util.scaledHeight(150));
            etrayScreen.Controls.Add(fp);

            CaptionLabel.Text = getMessage("SetupDate.Caption");

            getNavigationLabel().EnableDownLabel = true;
            getNavigationLabel().EnableUpLabel = true;

            // flow controll
            fields.valueChanged += delegate(object sender, EventArgs ea)
            {
                // Each of the three switches turns on focus for its own label when that field is
                // current and turns it off otherwise, so one label is highlighted after any cursor
                // change.
                switch (fields.Current)
                {
                    case Field.Day:
                        day.focusOn();
                        break;
                    default:
                        day.focusOff();
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Month:
                        month.focusOn();
                        break;
                    default:
                        month.focusOff();
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Year:
                        year.focusOn();
                        break;
                    default:
                        year.focusOff();
                        break;
                }
            };

            // A second handler keeps the description text in step with the cursor by showing the
            // hint message for whichever field is current.
            fields.valueChanged += delegate(object sender, EventArgs ea)
            {
                switch (fields.Current)
                {
                    case Field.Day:
                        descriptionLabel.Text = getMessage("SetupDate.Day.Description");
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Month:
                        descriptionLabel.Text = getMessage("SetupDate.Month.Description");
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Year:
                        descriptionLabel.Text = getMessage("SetupDate.Year.Description");
                        break;
                }
            };

            // Re-enables switching off, which finishSetupDate disabled on the previous visit.
            canSwitchOff = true;
        }

        /// <summary>
        /// Rotates the focused field. When the field is the day, days that do not exist in the
        /// chosen month and year are skipped forward; after a month or year change, a day the new
        /// month lacks steps back to its last day.
        /// </summary>
        public override void upPressEvent(Object sender, EventArgs ea)
        {
            switch (fields.Current)
            {
                case Field.Month:
                    month.nextValue();
                    break;
                case Field.Day:
                    day.nextValue();
                    break;
                case Field.Year:
                    year.nextValue();
                    break;
            }

            if (fields.Current == Field.Day)
            {
                // DaysInMonth throws for a month outside 1–12 or a year outside 1–9999, so the
                // label keys must stay in those ranges. On the day field the loop ends only once
                // nextValue reaches a day that fits, e.g. in February 2023 (28 days), up from 28
                // also skips 29, 30 and 31.
                while (day.Current.Key > DateTime.DaysInMonth(year.Current.Key, month.Current.Key))
                {
                    day.nextValue();
                }
            }
            else
            {
                // After a month or year change the day steps back instead, e.g. up from January 31
                // to February 2024 (29 days) steps the day 31 → 30 → 29.
                while (day.Current.Key > DateTime.DaysInMonth(year.Current.Key, month.Current.Key))
                {
                    day.prevValue();
                }
            }
        }

        public override void downPressEvent(Object sender, EventArgs ea)
        {
            switch (fields.Current)
            {
                case Field.Month:
                    month.prevValue();
                    break;
                case Field.Day:
                    day.prevValue();
                    break;
                case Field.Year:
                    year.prevValue();
                    break;
            }

            // Only the day is adjusted. A day chosen earlier is stepped back if the month or
            // year is changed afterwards and no longer allows it.
            if (fields.Current == Field.Day || fields.Current == Field.Month || fields.Current == Field.Year)
            {
                // Example: with February 29 selected, down on the year from 2024 to 2023 leaves 28
                // days, so the day steps back once to 28.
                while (day.Current.Key > DateTime.DaysInMonth(year.Current.Key, month.Current.Key))
                {
                    day.prevValue();
                }
            }
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            // OK on the month or day only advances the cursor; nothing is committed until OK is
            // pressed on the year.
            switch (fields.Current)
            {
                case Field.Month:
                    fields.next();
                    break;
                case Field.Day:
                    fields.next();
                    break;
                case Field.Year:
                    finishSetupDate();
                    break;
            }
        }

        public override bool possibleSwitchOff()
        {
            return canSwitchOff;
        }


        private void finishSetupDate()
        {
            // Cleared before the clock is written, so possibleSwitchOff reports false from this
            // point on.
            canSwitchOff = false;

            // The current local time is read first, so hour, minute and second are kept and only
            // the date parts are replaced.
            InteropServicesWrapper.SystemTime st = new InteropServicesWrapper.SystemTime();
            InteropServicesWrapper.GetLocalTime(ref st);

            // Label keys are cast to ushort to match the struct fields.
            st.Day = (ushort) day.Current.Key;
            st.Month = (ushort) month.Current.Key;
            st.Year = (ushort) year.Current.Key;

            if (InteropServicesWrapper.SetLocalTime(ref st))
            {
                TraceMonitor.Write("Error occured when set changed time in SetupTimeScreen!");
            }

            leaveScreenEvent(new ScreenEventArgs());
        }       
    }
}
