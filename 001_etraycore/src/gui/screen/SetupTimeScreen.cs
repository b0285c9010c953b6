/*
 * Lets the user set the clock as 12-hour hours, minutes and seconds plus an AM/PM choice, while
 * the fields not being edited keep ticking. focus loads the local time into the labels and a copy
 * of DateTime.Now into setupTime. update advances setupTime by 100 ms per call and refreshes every
 * number field except the one under the cursor. OK on a number field writes that label into
 * setupTime and moves the cursor on. OK on AM/PM calls finishSetupTime, which converts the labels
 * to a local time, writes it and leaves. initializeScreen must run before focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace etray_core.gui.screen
{
    class SetupTimeScreen : Screen
    {
        private enum Action
        {
            SelectField,
            EditField
        } ;
        /// <summary>
        /// Order of the editable fields; TimeOfDate is the AM/PM label.
        /// </summary>
        private enum Field { Hour = 0, Minute, Second, TimeOfDate };
        private RotatingLabel hours, minutes, seconds, am_pm;

        /// <summary>
        /// Running copy of the displayed time: update advances it, and okReleaseEvent replaces one
        /// part at a time with the edited value.
        /// </summary>
        private DateTime setupTime;
        /// <summary>
        /// Returned by possibleSwitchOff; finishSetupTime clears it and only initializeScreen sets
        /// it again.
        /// </summary>
        private bool canSwitchOff = true;

        private LinearBuffer<Field> fields = new LinearBuffer<Field>(new Field[] { Field.Hour, Field.Minute, Field.Second, Field.TimeOfDate });

        public SetupTimeScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SetupTime, size, etrayScreen)
        {

        }

        public override void focus()
        {
            InteropServicesWrapper.SystemTime st = new InteropServicesWrapper.SystemTime();

            // Both branches make the same GetLocalTime call, so the result does not depend on this
            // platform test.
            if ("WinCE".Equals(Environment.OSVersion.Platform))
            {
                InteropServicesWrapper.GetLocalTime(ref st);
            }
            else
            {
                // for development
                InteropServicesWrapper.GetLocalTime(ref st);
            }

            // Converts the 24-hour clock to 12-hour form: 0 → 12 AM, 9 → 9 AM, 12 → 12 PM, 13 → 1
            // PM. AM/PM key 0 is before noon and 1 is from noon on.
            int hour = st.Hour % 12;
            if (hour == 0)
            {
                hour = 12;
            }

            hours.DataSource.setCurrentKey(hour);
            am_pm.DataSource.setCurrentKey(st.Hour < 12 ? 0 : 1);
            minutes.DataSource.setCurrentKey(st.Minute);
            seconds.DataSource.setCurrentKey(st.Second);
            // Every visit starts with the cursor on the hour.
            fields.Current = Field.Hour;

            // setupTime starts from DateTime.Now, not from the struct, and drives the ticking
            // labels from here on.
            setupTime = new DateTime(DateTime.Now.Ticks);
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();

            Settings settings = Screen.getSettings();


            FlowLayoutPanel fp;
            fp = new FlowLayoutPanel();
            hours = Util.createHourLabel();
            minutes = Util.createMinuteLabel();
            seconds = Util.createSecondsLabel();
            am_pm = Util.createAmPmLabel();


            TextLabel delimiter1 = new TextLabel();
            TextLabel delimiter2 = new TextLabel();


            hours.Font = Screen.getSettings().getDefaultFont; 
            // Each label is sized for its widest text ("00" or "AM"), so the row keeps the same
            // width as the values rotate.
            hours.Size = hours.GetPreferedSize("00"); 
            hours.DataSource.setCurrentKey(1);


            delimiter1.Font = settings.getDefaultFont;
            delimiter1.Size = new Size(delimiter1.GetPreferedSize(":").Width, hours.Size.Height);
            delimiter1.Text = ":";

            minutes.Font = Screen.getSettings().getDefaultFont; 
            minutes.Size = minutes.GetPreferedSize("00"); 
            minutes.DataSource.setCurrentKey(0);

            delimiter2.Font = settings.getDefaultFont;
            delimiter2.Size = new Size(delimiter1.GetPreferedSize("/").Width, hours.Size.Height);
            delimiter2.Text = ":";

            seconds.Font = Screen.getSettings().getDefaultFont; 
            seconds.Size = seconds.GetPreferedSize("00"); 
            seconds.DataSource.setCurrentKey(0);


            am_pm.Font = settings.getDefaultFont;
            am_pm.Size = am_pm.GetPreferedSize("AM");
            am_pm.DataSource.setCurrentKey(0);


            fp.Controls.Add(hours);
            fp.Controls.Add(delimiter1);
            fp.Controls.Add(minutes);
            fp.Controls.Add(delimiter2);
            fp.Controls.Add(seconds);
            fp.Controls.Add(am_pm);
            fp.processLayout();
            // Centres the row horizontally: half the display width minus half the row's preferred
            // width.
            fp.Location = new Point(settings.DisplaySize.Width / 2 - (fp.GetPreferedSize).Width / 2, Util.scaledHeight(150));
            etrayScreen.Controls.Add(fp);

            CaptionLabel.Text = getMessage("SetupTime.Caption");

            // init flow controll
            fields.valueChanged += delegate(object sender, EventArgs ea) {
                // Four switches, one for each label: the label of the current field gets focus and
                // the other three lose it, so one label is highlighted at a time.
                switch (fields.Current)
                {
                    case Field.Hour:
                        hours.focusOn();
                        break;
                    default:
                        hours.focusOff();
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Minute:
                        minutes.focusOn();
                        break;
                    default:
                        minutes.focusOff();
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Second:
                        seconds.focusOn();
                        break;
                    default:
                        seconds.focusOff();
                        break;
                }

                switch (fields.Current)
                {
                    case Field.TimeOfDate:
                        am_pm.focusOn();
                        break;
                    default:
                        am_pm.focusOff();
                        break;
                }
            };

            fields.valueChanged += delegate(object sender, EventArgs ea)
            {
                // Sets the description hint for the current field; each switch writes only when
                // its own field is current.
                switch (fields.Current)
                {
                    case Field.Hour:
                        descriptionLabel.Text = getMessage("SetupTime.Hour.Description");
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Minute:
                        descriptionLabel.Text = getMessage("SetupTime.Minute.Description");
                        break;
                }

                switch (fields.Current)
                {
                    case Field.Second:
                        descriptionLabel.Text = getMessage("SetupTime.Second.Description");
                        break;
                }

                switch (fields.Current)
                {
                    case Field.TimeOfDate:
                        descriptionLabel.Text = getMessage("SetupTime.Meridiem.Description");
                        break;
                }
            };

            // Re-enables switching off after an earlier finishSetupTime.
            canSwitchOff = true;
        }

        public override void upPressEvent(Object sender, System.EventArgs ea)
        {
            // Up and down rotate only the label under the cursor. setupTime is not touched until
            // OK, so update keeps the other labels ticking in the meantime.
            switch (fields.Current)
            {
                case Field.Hour:
                    hours.nextValue();
                    break;
                case Field.Minute:
                    minutes.nextValue();
                    break;
                case Field.Second:
                    seconds.nextValue();
                    break;
                case Field.TimeOfDate:
                    am_pm.nextValue();
                    break;
            }
        }

        public override void downPressEvent(Object sender, System.EventArgs ea)
        {
            switch (fields.Current)
            {
                case Field.Hour:
                    hours.prevValue();
                    break;
                case Field.Minute:
                    minutes.prevValue();
                    break;
                case Field.Second:
                    seconds.prevValue();
                    break;
                case Field.TimeOfDate:
                    am_pm.prevValue();
                    break;
            }
        }

        public override void okReleaseEvent(Object sender, System.EventArgs ea)
        {
            switch (fields.Current)
            {
                case Field.Hour:
                    // The hour label holds 1–12 and is stored as setupTime's hour unchanged; the
                    // AM/PM choice is applied only in finishSetupTime. Minute and second come from
                    // the running setupTime.
                    setupTime = new DateTime(setupTime.Year, setupTime.Month, setupTime.Day, hours.DataSource.getCurrentKey(), setupTime.Minute, setupTime.Second);
                    fields.next();
                    break;
                case Field.Minute:
                    setupTime = new DateTime(setupTime.Year, setupTime.Month, setupTime.Day, setupTime.Hour, minutes.DataSource.getCurrentKey(), setupTime.Second);
                    fields.next();
                    break;
                case Field.Second:
                    setupTime = new DateTime(setupTime.Year, setupTime.Month, setupTime.Day, setupTime.Hour, setupTime.Minute, seconds.DataSource.getCurrentKey());
                    fields.next();
                    break;
                case Field.TimeOfDate:
                    finishSetupTime();
                    break;
            }
        }

        public override void update()
        {
            // The clock keeps real pace only if update runs every 100 ms; each call adds that
            // amount, so ten calls move the seconds on by one.
            setupTime = setupTime.AddMilliseconds(100);

            // The field under the cursor is skipped so the ticking time does not overwrite the
            // user's edit; the AM/PM label is never refreshed here.
            if (fields.Current != Field.Hour)
            {
                // Same 12-hour mapping as in focus, so hour 0 shows as 12.
                int hour = setupTime.Hour % 12;
                if (hour == 0)
                {
                    hour = 12;
                }
                hours.DataSource.setCurrentKey(hour);
            }

            if (fields.Current != Field.Minute)
            {
                minutes.DataSource.setCurrentKey(setupTime.Minute);
            }

            if (fields.Current != Field.Second)
            {
                seconds.DataSource.setCurrentKey(setupTime.Second);
            }
        }

        public override bool possibleSwitchOff()
        {
            return canSwitchOff;
        }


        private void finishSetupTime()
        {
            // Cleared first, so possibleSwitchOff reports false from this point on.
            canSwitchOff = false;

            InteropServicesWrapper.SystemTime st = new InteropServicesWrapper.SystemTime();
            // The current local time is read and passed to AdjustTimeForAMOrPM together with the
            // label values.
            InteropServicesWrapper.GetLocalTime(ref st);

            // Reads the labels, not setupTime. update refreshes every field except the current
            // one, so hour, minute and second here are the ticking values at the moment OK is
            // pressed on AM/PM. The AM/PM label passes its display value, not its key.
            InteropServicesWrapper.SystemTime localTime = Util.AdjustTimeForAMOrPM(hours.DataSource.getCurrentKey(), minutes.DataSource.getCurrentKey(),
                                                                               seconds.DataSource.getCurrentKey(), st, am_pm.DataSource.currentValue().Value);
            if (InteropServicesWrapper.SetLocalTime(ref localTime))
            {
                TraceMonitor.Write("Error occured when set changed time in SetupTimeScreen!");
            }

            // The screen is left whatever SetLocalTime returned.
            leaveScreenEvent(new ScreenEventArgs());
        }       
    }
}
