/*
 * Exports a measurement container passed in the screen state to a CSV file on a USB stick, then
 * returns to the calling screen and can forward a follow-up target key. initializeScreen reads the
 * container and the caller key, and both it and focus leave at once with a cancel event when there
 * are no measurements. On OK, okReleaseEvent checks the stick, makes sure a csv_export folder
 * exists, runs DataContainer.exportDataToCSV inline and records success or error in state. update
 * turns that state into result texts and FINISH, and a later OK release leaves. processError and
 * processFinish set the same result states from outside.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    /// <summary>
    /// This screen is used to export all measurements of a trace to a csv file on a USB stick.
    /// For commands that can be used with this screen see:
    /// @link ScreenKey.TraceListFunctionScreen @endlink
    /// </summary>
    /// \ingroup etray_core_gui_screen
    public class ExportMeasurementsToCSVScreen : DefaultMessageScreen
    {
        /// <summary>
        /// Where to go if this screen is left normally. Give a valid screen name as a value for this
        /// key to chain with other screens.
        /// </summary>
        public const string KEY_TARGET_AFTER_SCREEN = "key.target.after.screen";
        /// <summary>
        /// Each Abort call checks this for null first, so Dispose and the ABORTED branch both work
        /// when no thread was started.
        /// </summary>
        private Thread exportThread;
        private ScreenKey calledFrom;
        /// <summary>
        /// Holds the incoming state map so that every leave path can forward
        /// KEY_TARGET_AFTER_SCREEN; it is null until initializeScreen runs, so focus and
        /// okReleaseEvent rely on that call coming first.
        /// </summary>
        private ScreenKeyValueMap skvm = null;
        /// <summary>
        /// If this is null, or getSize reports fewer than 1 entry, the screen cancels itself.
        /// </summary>
        private DataContainer measurements = null;

        /// <summary>
        /// USB_UNKNOWN is the first value and so the default, which makes a new screen wait for
        /// confirmation; update turns THREAD_FINISH and THREAD_ERROR into FINISH.
        /// </summary>
        public enum State { USB_UNKNOWN, ABORTED, COPY, THREAD_FINISH, THREAD_ERROR, FINISH }
        private State state;

        public ExportMeasurementsToCSVScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ExportMeasurementsToCSVScreen, size, etrayScreen)
        {
            caption = getMessage("ExportMeasurements2CSV.Caption");
        }

        public override void focus()
        {
            InformationLabel.Text = getMessage("ExportMeasurements2CSV.Export");
            InformationLabel.Visible = true;
            // The insert-stick hint shows only while no stick is detected; okReleaseEvent checks
            // again on OK.
            if (!Util.isUsbAvailable())
            {
                InformationSecondLabel.Text = getMessage("CopyToUsb.InsertUsbStick");
                InformationSecondLabel.Visible = true;
            }
            else
            {
                InformationSecondLabel.Visible = false;
            }

            // If the measurement test fails here, the cancel map carries the caller key and, when
            // present, the follow-up target, so a chained flow can still continue.
            if (!testMeasurements())
            {
                // cancel this screen without prompting the user
                CancelScreenEventArgs o = new CancelScreenEventArgs();
                ScreenKeyValueMap skvp = new ScreenKeyValueMap();
                if (skvm.ContainsKey(KEY_TARGET_AFTER_SCREEN))
                {
                    skvp.Add(KEY_TARGET_AFTER_SCREEN, skvm.Value(KEY_TARGET_AFTER_SCREEN));
                }
                skvp.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
                o.StatePersistenz = skvp;
                leaveScreenEvent(o);
            }
            else
            {
                enableNavigation(DefaultMessageScreen.Navigation.OK_SMALL_CANCEL, Button.OK);
            }
        }

        /// <summary>
        /// Aborts a thread that is still set before the base disposal runs.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            if (exportThread != null)
            {
                exportThread.Abort();
            }
            base.Dispose(disposeAll);
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            // With SMALL_CANCEL selected while waiting, the screen leaves without exporting and
            // forwards the same keys as the automatic cancel paths; return keeps the OK branch
            // below from running.
            if (state == State.USB_UNKNOWN)
            {
                if (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL)
                {
                    CancelScreenEventArgs o = new CancelScreenEventArgs();
                    ScreenKeyValueMap skvp = new ScreenKeyValueMap();
                    if (skvm.ContainsKey(KEY_TARGET_AFTER_SCREEN))
                    {
                        skvp.Add(KEY_TARGET_AFTER_SCREEN, skvm.Value(KEY_TARGET_AFTER_SCREEN));
                    }
                    skvp.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
                    o.StatePersistenz = skvp;
                    leaveScreenEvent(o);
                    return;
                }
            }

            if (state == State.USB_UNKNOWN)
            {
                if (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.OK)
                {
                    // A missing stick only changes the text and keeps USB_UNKNOWN, so the user can
                    // insert one and press OK again.
                    if (!Util.isUsbAvailable())
                    {
                        InformationLabel.Text = getMessage("CopyToUsb.NoUsbStick");
                    }
                    else if (!checkExistCSVDirectory())
                    {
                        // If the folder can neither be found nor created, the state also stays
                        // USB_UNKNOWN for another try, and the second label is emptied.
                        InformationLabel.Text = getMessage("CopyToUsb.UsbNotWritable");
                        InformationSecondLabel.Text = "";
                    }
                    else
                    {
                        state = State.COPY;

                        // The export runs inside this handler and returns "error" on failure; any
                        // other text is shown with .csv appended, so a result of measure_01
                        // displays as measure_01.csv.
                        string resultFlag = measurements.exportDataToCSV();
                        if (resultFlag == "error")
                        {
                            state = State.THREAD_ERROR;
                        }
                        else
                        {
                            state = State.THREAD_FINISH;
                            InformationSecondLabel.Text = resultFlag + ".csv";
                        }

                        // Only OK remains offered; the next update shows the result and sets
                        // FINISH, and after that OK leaves the screen.
                        enableNavigation(Navigation.OK, Button.OK);
                    }
                }
            }
            else if (state == State.COPY)
            {
                // An OK release during COPY marks the run aborted; update then shows the abort
                // text and sets FINISH.
                state = State.ABORTED;
            }
            else if (state == State.FINISH)
            {
                // For a normal exit a plain ScreenEventArgs is used rather than a cancel, carrying
                // the caller key and the optional follow-up target.
                ScreenKeyValueMap skvp = new ScreenKeyValueMap();
                if (skvm.ContainsKey(KEY_TARGET_AFTER_SCREEN))
                {
                    skvp.Add(KEY_TARGET_AFTER_SCREEN, skvm.Value(KEY_TARGET_AFTER_SCREEN));
                }
                skvp.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
                ScreenEventArgs o = new ScreenEventArgs();
                o.StatePersistenz = skvp;

                leaveScreenEvent(o);
            }
        }

        private bool testMeasurements()
        {
            // An export needs at least one entry, so a getSize of 0 counts as nothing to export.
            return (measurements != null && measurements.getSize() >= 1);
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            // Kept in the field so that the leave paths can later read KEY_TARGET_AFTER_SCREEN
            // from it.
            skvm = (ScreenKeyValueMap)sea;
            if (skvm.ContainsKey(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT))
            {
                measurements = (DataContainer)skvm.Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT);
            }

            // Without measurements the screen cancels itself here, before any confirmation is
            // shown, and returns before the caller key is read.
            if (!testMeasurements())
            {
                // cancel this screen without prompting the user
                CancelScreenEventArgs o = new CancelScreenEventArgs();
                ScreenKeyValueMap skvp = new ScreenKeyValueMap();
                skvp.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
                if (skvm.ContainsKey(KEY_TARGET_AFTER_SCREEN))
                {
                    skvp.Add(KEY_TARGET_AFTER_SCREEN, skvm.Value(KEY_TARGET_AFTER_SCREEN));
                }
                o.StatePersistenz = skvp;
                leaveScreenEvent(o);
                return;
            }

            // The caller key is optional; when it is absent, calledFrom keeps its current value.
            if (skvm.ContainsKey(TraceListFunctionScreen.KEY_CALLED_FROM))
            {
                calledFrom = (ScreenKey)skvm.Value(TraceListFunctionScreen.KEY_CALLED_FROM);
            }
        }

        private bool checkExistCSVDirectory()
        {
            // The folder is csv_export directly under the stick root; a root of /usb gives
            // /usb/csv_export.
            DirectoryInfo di = new DirectoryInfo(String.Format("{0}/csv_export", Util.getUsbRoot().FullName));

            bool returnValue = false;
            if (di != null && di.Exists)
            {
                return true;
            }
            else
            {
                // IO and access failures during creation are logged rather than thrown; the
                // finally block asks the file system again, so the result reflects whether the
                // folder exists after the attempt.
                try
                {
                    di.Create();
                }
                catch (IOException ioe)
                {
                    TraceMonitor.LogException(ioe);
                }
                catch (UnauthorizedAccessException uae)
                {
                    TraceMonitor.LogException(uae);
                }
                finally
                {
                    returnValue = Directory.Exists(di.FullName);
                }

            }

            return returnValue;
        }

        public override void setTlInformation(string text)
        {
            base.setTlInformation(text);
        }

        /// <summary>
        /// update is called repeatedly; it moves each result state to FINISH with its message and,
        /// while waiting for confirmation, shows a description that matches the selected button.
        /// </summary>
        public override void update()
        {
            if (state == State.ABORTED)
            {
                enableNavigation(Navigation.OK, Button.OK);
                descriptionLabel.Text = getMessage("General.Continue");
                InformationLabel.Text = getMessage("CopyToUsb.AbortByUser");
                InformationSecondLabel.Visible = false;
                if (exportThread != null)
                {
                    exportThread.Abort();
                }
                state = State.FINISH;
            }
            else if (state == State.THREAD_FINISH)
            {
                enableNavigation(Navigation.OK, Button.OK);
                descriptionLabel.Text = getMessage("General.Continue");
                InformationLabel.Text = getMessage("CopyToUsb.ExportFinish");
                state = State.FINISH;
            }
            else if (state == State.THREAD_ERROR)
            {
                enableNavigation(Navigation.OK, Button.OK);
                descriptionLabel.Text = getMessage("General.Continue");
                InformationLabel.Text = getMessage("CopyToUsb.Error");
                InformationSecondLabel.Text = getMessage("CopyToUsb.Error.Second");
                state = State.FINISH;
            }
            else if (state == State.USB_UNKNOWN)
            {
                // In USB_UNKNOWN the description follows the selection: OK explains the export,
                // and SMALL_CANCEL says the flow continues without one.
                if (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.OK)
                {
                    descriptionLabel.Text = getMessage("ExportMeasurements2CSV.Info");
                }
                else if (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL)
                {
                    descriptionLabel.Text = getMessage("ExportMeasurements2CSV.ContinueNoExport");
                }
            }
            else
            {
                // In the remaining states a selected cancel button shows the cancel text, and in
                // FINISH a selected OK shows the continue text.
                if ((currentNavigation == Navigation.CANCEL && navigation[Navigation.CANCEL].Current == Button.CANCEL) ||
                    (currentNavigation == Navigation.OK_SMALL_CANCEL && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL))
                {
                    descriptionLabel.Text = getMessage("General.Cancel");
                }
                else if (state == State.FINISH)
                {
                    if ((currentNavigation == Navigation.OK) ||
                    (currentNavigation == Navigation.OK_SMALL_CANCEL && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.OK))
                    {
                        descriptionLabel.Text = getMessage("General.Continue");
                    }
                }
            }
        }

        /// <summary>
        /// These only set state; the next update call makes all label and navigation changes.
        /// </summary>
        public override void processError()
        {
            state = State.THREAD_ERROR;
        }
        public override void processFinish()
        {
            state = State.THREAD_FINISH;
        }
    }
}
