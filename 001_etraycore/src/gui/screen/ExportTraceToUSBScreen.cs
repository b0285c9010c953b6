/*
 * Copies the traces passed in the screen state to an EtrayTraces folder on a USB stick, using a
 * background thread whose body is ExportTraceHtmlGenerator.process. initializeScreen reads the
 * trace list and the caller key. okReleaseEvent checks the stick and the folder, starts the thread
 * and switches to COPY, and processFinish or processError record the outcome. update turns that
 * outcome or a user abort into FINISH, after which an OK release leaves with the caller key.
 * Dispose aborts the thread if it is still set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;


namespace etray_core.gui.screen
{
    /// <summary>
    /// This screen is used to export a trace to the USB file storage.
    /// For commands that can be used with this screen see:
    /// @link ScreenKey.TraceListFunctionScreen @endlink
    /// </summary>
    /// \ingroup etray_core_gui_screen
    public class ExportTraceToUSBScreen : DefaultMessageScreen
    {
        public static String KEY_COPY_ALL_TRACES = "traces.copy.all";
        public static String KEY_TRACE_INFO = "traces.copy.traceinfo";
        /// <summary>
        /// okReleaseEvent starts this thread, and update and Dispose abort it.
        /// </summary>
        private Thread exportThread;
        private ScreenKey calledFrom;

        List<Util.TraceInfo> tiList;

        /// <summary>
        /// processFinish and processError set THREAD_FINISH and THREAD_ERROR, and update turns each
        /// into FINISH.
        /// </summary>
        public enum State { USB_UNKNOWN, START, ABORTED, COPY, THREAD_FINISH, THREAD_ERROR, FINISH };
        private State state;

        public ExportTraceToUSBScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ExportTraceToUSBScreen, size, etrayScreen)
        {
            caption = getMessage("ExportTrace2Usb.Caption");
        }

        /// <summary>
        /// The format text gets the trace count as argument 0, and the singular text is used for
        /// exactly one trace; with no traces the text set by initializeScreen is kept.
        /// </summary>
        public override void focus()
        {
            if (tiList != null && tiList.Count > 0)
            {
                InformationLabel.Text = String.Format(tiList.Count > 1 ? getMessage("ExportTrace2Usb.Export.MoreThanOneTrace") : getMessage("ExportTrace2Usb.Export.OneTrace"), tiList.Count);
            }
            // The second label asks for a stick every time the screen gets focus; the availability
            // check happens only on OK.
            InformationSecondLabel.Text = getMessage("CopyToUsb.InsertUsbStick");
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;

            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
        }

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
            // SMALL_CANCEL before the copy starts leaves with a cancel event; return keeps the OK
            // branch below from running.
            if (state == State.USB_UNKNOWN)
            {
                if (navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL)
                {
                    CancelScreenEventArgs o = new CancelScreenEventArgs();
                    ScreenKeyValueMap skvp = new ScreenKeyValueMap();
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
                    // Each failed check returns and keeps USB_UNKNOWN, so the user can fix the
                    // stick and press OK again.
                    if (!Util.isUsbAvailable())
                    {
                        InformationLabel.Text = getMessage("CopyToUsb.NoUsbStick");
                        return;
                    }
                    else if (!checkExistTraceDirectory())
                    {
                        InformationLabel.Text = getMessage("CopyToUsb.UsbNotWritable");
                        InformationSecondLabel.Text = getMessage("CopyToUsb.UsbNotWritable.Second");
                        return;
                    }
                    else
                    {
                        // The generator receives this screen, the trace list and the target
                        // folder, and its process method is the thread body, so the UI keeps
                        // updating while the copy runs.
                        ExportTraceHtmlGenerator etg = new ExportTraceHtmlGenerator(this, tiList, new DirectoryInfo(String.Format("{0}/EtrayTraces", Util.getUsbRoot().FullName)));
                        exportThread = new Thread(new ThreadStart(etg.process));
                        exportThread.Start();

                        state = State.COPY;
                        // Only CANCEL is offered while copying, and an OK release in COPY requests
                        // the abort.
                        enableNavigation(Navigation.CANCEL, Button.CANCEL);
                    }
                }
            }
            else if (state == State.COPY)
            {
                state = State.ABORTED;
            }
            else if (state == State.FINISH)
            {
                ScreenKeyValueMap skvp = new ScreenKeyValueMap();
                skvp.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
                ScreenEventArgs o = new ScreenEventArgs();
                o.StatePersistenz = skvp;

                leaveScreenEvent(o);
            }
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            ScreenKeyValueMap skvm = (ScreenKeyValueMap)sea;
            tiList = (List<Util.TraceInfo>)skvm.Value(Const.KEY_TRACES_FOR_PROCESSING);
            // With no traces the state becomes FINISH, so an OK release leaves at once; focus
            // keeps the message set here because it only formats a text when there are traces.
            if (tiList == null || tiList.Count < 1)
            {
                InformationLabel.Text = getMessage("CopyToUsb.NoTracesToCopy");
                state = State.FINISH;
            }

            calledFrom = (ScreenKey)skvm.Value(TraceListFunctionScreen.KEY_CALLED_FROM);
        }

        private bool checkExistTraceDirectory()
        {
            DirectoryInfo di = new DirectoryInfo(String.Format("{0}/EtrayTraces", Util.getUsbRoot().FullName));

            // An existing folder is accepted as it is; otherwise it is created as a subdirectory
            // of the stick root.
            if (di != null && di.Exists)
            {
                return true;
            }

            di = new DirectoryInfo(Util.getUsbRoot().FullName);

            // CreateSubdirectory throws on IO or access failure instead of returning false, so an
            // unwritable stick is caught here and reported as not writable.
            try
            {
                di = di.CreateSubdirectory("EtrayTraces");
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            return (di != null && di.Exists);
        }

        public override void setTlInformation(string text)
        {
            base.setTlInformation(text);
        }

        public override void update()
        {
            if (state == State.ABORTED)
            {
                enableNavigation(Navigation.OK, Button.OK);
                InformationLabel.Text = getMessage("CopyToUsb.AbortByUser");
                InformationSecondLabel.Visible = false;
                // exportThread is set in this state, because ABORTED is reached only from COPY,
                // and COPY is entered only after the thread has started.
                exportThread.Abort();
                state = State.FINISH;
            }
            else if (state == State.THREAD_FINISH)
            {
                enableNavigation(Navigation.OK, Button.OK);
                InformationLabel.Text = getMessage("CopyToUsb.ExportFinish");
                InformationSecondLabel.Text = getMessage("CopyToUsb.RemoveUsbStick");
                state = State.FINISH;
            }
            else if (state == State.THREAD_ERROR)
            {
                // The error branch keeps the current texts and only switches to OK navigation.
                enableNavigation(Navigation.OK, Button.OK);
                state = State.FINISH;
            }
        }

        /// <summary>
        /// These only set state and leave all label and navigation changes to the next update call.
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
