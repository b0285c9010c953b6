/*
 * Lets the user copy the device's log files from storage to a USB stick on a background thread.
 * focus() sets the labels and buttons depending on whether the SD card is present.
 * okReleaseEvent() runs a small state machine: it checks for the stick, builds the
 * source/destination list and starts a FileCopyWorker thread. The worker reports back through the
 * IMessageScreen calls processFinish()/processError(), which only set the shared state field.
 * update() then turns those states into labels and navigation, and always ends in FINISH, where
 * the next OK leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace etray_core
{
    namespace gui.screen
    {
        /// <summary>
        /// Drives the copy through the State values below. The field is written both by UI handlers
        /// and by the worker thread.
        /// </summary>
        internal class LogfileCopyToUSBScreen : DefaultMessageScreen
        {
            public LogfileCopyToUSBScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
                : base(ScreenKey.LogfileCopyToUSBScreen, size, etrayScreen)
            {
                caption = Screen.getMessage("CopyToUsb.Caption");
            }

            #region Variables

            /// <summary>
            /// Only these transitions occur in the code below: USB_UNKNOWN to COPY to
            /// ABORTED/THREAD_FINISH/THREAD_ERROR to FINISH, or MICROSDCARD_NOT_FOUND straight from
            /// focus().
            /// </summary>
            public enum State
            {
                USB_UNKNOWN,        //!< the USB-stick status is unknown
                START,              //!< the user can start the copy
                ABORTED,            //!< the copy proccess is abort by user-hand
                COPY,               //!< start the copy proccess
                THREAD_FINISH,      //!< the thread has been finish the copy proccess
                THREAD_ERROR,       //!< an error occourse while the copy proccess
                MICROSDCARD_NOT_FOUND,//!< an error occourse while searching source for copy. path /SDCard/log was invalid
                FINISH              //!< Finish copy-screen
            };

            /// <summary>
            /// Starts as USB_UNKNOWN because that is the first enum member (value 0), the default
            /// for an unassigned enum field.
            /// </summary>
            private State state; //!< actual state

            /// <summary>
            /// Stays null until a copy starts. update() only aborts it in ABORTED, which is
            /// reachable only from COPY, set right after the thread is started.
            /// </summary>
            private Thread copyThread = null;           //!< the thread performing the copy proccess

            #endregion //Variables

            #region Override Forms.Screen

            /// <summary>
            /// Without an SD card only Cancel is offered and the state becomes
            /// MICROSDCARD_NOT_FOUND, so okReleaseEvent can only leave the screen.
            /// </summary>
            public override void focus()
            {
                if (Util.isSDCardAvailable())
                {
                    InformationLabel.Text = Screen.getMessage("CopyToUsb.CopyLogfileToUsb");
                    InformationSecondLabel.Text = Screen.getMessage("CopyToUsb.InsertUsbStick");
                    enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
                }
                else
                {
                    InformationLabel.Text = Screen.getMessage("CopyToUsb.InformationLabel.CannotExportLog");
                    InformationSecondLabel.Text = Screen.getMessage("CopyToUsb.InformationSecondLabel.microSDNotFound");
                    enableNavigation(Navigation.CANCEL, Button.CANCEL);
                    state = State.MICROSDCARD_NOT_FOUND;
                }
            }

            /// <summary>
            /// Each OK release is dispatched by the current state and, where it matters, by the
            /// button currently selected in the active navigation.
            /// </summary>
            public override void okReleaseEvent(object sender, EventArgs ea)
            {
                if (state == State.MICROSDCARD_NOT_FOUND && navigation[Navigation.CANCEL].Current == Button.CANCEL)
                {
                    leaveScreenEvent(new CancelScreenEventArgs());
                }

                else if (state == State.USB_UNKNOWN && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL)
                {
                    leaveScreenEvent(new CancelScreenEventArgs());
                }
                else if (state == State.USB_UNKNOWN && 
                    navigation[Navigation.OK_SMALL_CANCEL].Current == Button.OK)
                {
                    // With no stick the state stays USB_UNKNOWN and OK/Cancel remain, so the user
                    // can insert a stick and press OK again.
                    if (!Util.isUsbAvailable())
                    {
                        InformationLabel.Text = Screen.getMessage("CopyToUsb.NoUsbStick");
                    }
                    else
                    {
                        InformationLabel.Text = Screen.getMessage("CopyToUsb.CopyLogfileToUsb");
                        // Flush is called before the worker thread starts reading
                        // TraceMonitor.LogFile.
                        TraceMonitor.Flush();
                        if (Util.isSDCardAvailable())
                        {
                            List<FileCopyWorker.FromTo> fromToList = new List<FileCopyWorker.FromTo>();
                            // The trace log always goes to the fixed name etray.log in the USB
                            // root.
                            fromToList.Add(new FileCopyWorker.FromTo(TraceMonitor.LogFile,
                                                                     Util.getUsbRoot().FullName +
                                                                     "/etray.log"));

                            // The charge monitor log is only added when it exists. A missing
                            // source would make CopyTo throw FileNotFoundException, an
                            // IOException, and end the whole copy in the error path.
                            if (File.Exists(ChargeMonitorLoggerSingleton.getInstance().LogFile))
                            {
                                fromToList.Add(new FileCopyWorker.FromTo(ChargeMonitorLoggerSingleton.getInstance().LogFile,
                                   Util.getUsbRoot().FullName + "/ChargeMonitorLog.txt"));
                            }


                            FileCopyWorker fcw = new FileCopyWorker(this, fromToList);
                            // The worker runs on its own thread; its only route back to this
                            // screen is the IMessageScreen calls on this instance.
                            copyThread = new Thread(fcw.process);
                            copyThread.Start();
                        }
                        else
                        {
                            List<FileCopyWorker.FromTo> fromToList = new List<FileCopyWorker.FromTo>();
                            fromToList.Add(new FileCopyWorker.FromTo(TraceMonitor.LogFile,
                                                                     Util.getUsbRoot().FullName +
                                                                     "/etray.log"));

                            if (File.Exists(ChargeMonitorLoggerSingleton.getInstance().LogFile))
                            {
                                fromToList.Add(new FileCopyWorker.FromTo(ChargeMonitorLoggerSingleton.getInstance().LogFile,
                                   Util.getUsbRoot().FullName + "/ChargeMonitorLog.txt"));
                            }

                            FileCopyWorker fcw = new FileCopyWorker(this, fromToList);
                            copyThread = new Thread(fcw.process);
                            copyThread.Start();                            
                        }
                        state = State.COPY;
                        // Only Cancel remains during the copy, so the next OK release while in
                        // COPY is treated as an abort request.
                        enableNavigation(Navigation.CANCEL, Button.CANCEL);
                    }
                }
                else if (state == State.COPY)
                {
                    // Only marks the request; the thread itself is stopped in update().
                    state = State.ABORTED;
                }
                else if (state == State.FINISH)
                {
                    // Leaves with plain ScreenEventArgs, unlike the cancel paths above, which use
                    // CancelScreenEventArgs.
                    leaveScreenEvent(new ScreenEventArgs());
                }
            }

            /// <summary>
            /// Performs the label and navigation changes that the worker's callbacks only signalled
            /// through state. Each handled state moves to FINISH so it is acted on once.
            /// </summary>
            public override void update()
            {
                if (state == State.ABORTED)
                {
                    enableNavigation(Navigation.OK, Button.OK);
                    InformationLabel.Text = Screen.getMessage("CopyToUsb.AbortByUser");
                    InformationSecondLabel.Visible = false;
                    // Abort raises ThreadAbortException inside FileCopyWorker.process, where it is
                    // caught and ignored, so no error message is shown.
                    copyThread.Abort();
                    state = State.FINISH;
                }
                else if (state == State.THREAD_FINISH)
                {
                    enableNavigation(Navigation.OK, Button.OK);
                    InformationLabel.Text = Screen.getMessage("CopyToUsb.LogfileSuccessfulCopied");
                    InformationSecondLabel.Text = Screen.getMessage("CopyToUsb.RemoveUsbStick");
                    state = State.FINISH;
                }
                else if (state == State.THREAD_ERROR)
                {
                    // No label change here: before calling processError the worker already set
                    // both information texts to the error messages.
                    enableNavigation(Navigation.OK, Button.OK);
                    state = State.FINISH;
                }
            }
            #endregion //Override Forms.Screen

            #region Override IMessageScreen

            /// <summary>
            /// Called from the worker thread; only sets state for update() to act on.
            /// </summary>
            public override void processError()
            {
                state = State.THREAD_ERROR;
            }

            public override void processFinish()
            {
                state = State.THREAD_FINISH;
            }
            #endregion //Override IMessageScreen

            #region Helpers

            /// <summary>
            /// Copies each FromTo pair in list order, then reports success once. The first IO or
            /// access error stops the remaining copies and reports an error.
            /// </summary>
            private class FileCopyWorker
            {
                public class FromTo
                {
                    public FromTo(String from, String to)
                    {
                        From = from;
                        To = to;
                    }

                    public String From { set; get; }
                    public String To { set; get; }
                }

                private List<FromTo> fiCoList;
                private IMessageScreen ms;

                public FileCopyWorker(IMessageScreen ms, List<FromTo> fiCoList)
                {
                    this.ms = ms;
                    this.fiCoList = fiCoList;
                }

                /// <summary>
                /// An existing destination is moved aside before each copy. For example, if
                /// etray.log and etray.1.log are already on the stick, etray.log is moved to
                /// etray.2.log and the new file is copied to etray.log.
                /// </summary>
                public void process()
                {
                    try
                    {
                        foreach (FromTo ft in fiCoList)
                        {
                            FileInfo toFile = new FileInfo(ft.To);

                            if (toFile.Exists)
                            {
                                renameExistingLogfile(toFile);
                            }
                            FileInfo fiCo = new FileInfo(ft.From);
                            // CopyTo(string) does not overwrite and throws IOException if the
                            // target exists, which is why an existing target is renamed first.
                            fiCo.CopyTo(ft.To);
                        }
                        ms.processFinish();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        ms.setTlInformation(Screen.getMessage("CopyToUsb.Error"));
                        ms.setTlInformationSecond(Screen.getMessage("CopyToUsb.Error.Second"));
                        ms.processError();
                    }
                    catch (IOException)
                    {
                        ms.setTlInformation(Screen.getMessage("CopyToUsb.Error"));
                        ms.setTlInformationSecond(Screen.getMessage("CopyToUsb.Error.Second"));
                        ms.processError();
                    }
                    catch (ThreadAbortException)
                    {
                        /// no error
                    }
                }

                /// <summary>
                /// Probes etray.1.log, etray.2.log and so on in the target's directory until a name
                /// is free, then moves the file there. The new name follows this pattern whatever
                /// the moved file was called.
                /// </summary>
                private void renameExistingLogfile(FileInfo fi)
                {
                    int i = 1;
                    while (true)
                    {
                        FileInfo newName = new FileInfo(string.Format("{0}/etray.{1}.log", fi.Directory.FullName, i));

                        if (!(newName != null && newName.Exists))
                        {
                            break;
                        }

                        i++;
                    }

                    fi.MoveTo(string.Format("{0}/etray.{1}.log", fi.Directory.FullName, i));
                }
            }

            /*
             * This worker checks the target file for existance and renames an existing one
             * to etray.[0-9]+.log. Then it appends all logs from sd-card into the target file.
             * Finally the temporary sd-card-logfile will be deleted
             */
            private class LogFileCopyWorker
            {
                /// <summary>
                /// Holds one source/destination path pair; process() below takes a single
                /// destination path instead of a list of these.
                /// </summary>
                public class FromTo
                {
                    public FromTo(String from, String to)
                    {
                        From = from;
                        To = to;
                    }

                    public String From { set; get; }
                    public String To { set; get; }
                }

                private IMessageScreen ms;
                private String toFile;

                public LogFileCopyWorker(IMessageScreen ms, String toFile)
                {
                    this.ms = ms;
                    this.toFile = toFile;
                }

                /// <summary>
                /// Concatenates up to ten log files from /SDCard/log into one destination:
                /// etray.9.log down to etray.1.log, then etray.log_tmp. Files that don't exist are
                /// skipped. If the directory is missing, it reports success without writing
                /// anything.
                /// </summary>
                public void process()
                {
                    try
                    {
                        DirectoryInfo diLog = new DirectoryInfo("/SDCard/log");

                        if (!diLog.Exists)
                        {
                            ms.processFinish();
                            return;
                        }

                        FileInfo fi = null;
                        Int64 sumLength = 0;
                        Int64 copyLength = 0;

                        // First pass only sums the sizes of the existing files, so updateInfo can
                        // show progress against the total.
                        for (int i = 9; i >= 0; i--)
                        {
                            if (i == 0)
                            {
                                fi = new FileInfo(Path.Combine(diLog.FullName, "etray.log_tmp"));
                            }
                            else
                            {
                                fi = new FileInfo(Path.Combine(diLog.FullName, string.Format("etray.{0}.log", i)));
                            }

                            if (fi.Exists)
                            {
                                sumLength += fi.Length;
                            }
                        }

                        // Any existing destination is moved to the next free etray.N.log beside it
                        // before the new file is created.
                        FileInfo dest = new FileInfo(toFile);
                        if (dest.Exists)
                        {
                            renameExistingLogfile(dest);
                        }

                        // FileMode.Create truncates or creates the destination, so each run writes
                        // a fresh file.
                        FileStream fileStreamDest = new FileStream(toFile, FileMode.Create);

                        // Sources are streamed through one reused 100 KB buffer instead of being
                        // read whole.
                        byte[] buffer = new byte[1024 * 100]; //100KB

                        for (int i = 9; i >= 0; i--)
                        {
                            if (i == 0)
                            {
                                fi = new FileInfo(Path.Combine(diLog.FullName, "etray.log_tmp"));
                            }
                            else
                            {
                                fi = new FileInfo(Path.Combine(diLog.FullName, string.Format("etray.{0}.log", i)));
                            }

                            if (fi.Exists)
                            {
                                FileStream fileStreamSource = new FileStream(fi.FullName, FileMode.Open);

                                while (true)
                                {
                                    int readCount = fileStreamSource.Read(buffer, 0, buffer.Length);
                                    if (readCount <= 0)
                                    {
                                        break;
                                    }
                                    fileStreamDest.Write(buffer, 0, readCount);
                                    copyLength += readCount;
                                    // Progress is reported after every chunk, so a 250 KB file
                                    // gives updates at 100, 200 and 250 KB copied.
                                    updateInfo(copyLength, sumLength);
                                    fileStreamDest.Flush();
                                }

                                fileStreamSource.Close();

                                // Only the temporary etray.log_tmp is deleted, and only after it
                                // has been fully copied; the numbered logs stay on the card.
                                if (i == 0)
                                {
                                    fi.Delete();
                                }
                            }
                        }

                        fileStreamDest.Close();
                        // The percentage text is cleared before success is reported.
                        ms.setTlInformationSecond("");
                        ms.processFinish();
                    }
                    catch (IOException)
                    {
                        ms.setTlInformation(Screen.getMessage("CopyToUsb.Error"));
                        ms.setTlInformationSecond(Screen.getMessage("CopyToUsb.Error.Second"));
                        ms.processError();
                    }
                    catch (ThreadAbortException)
                    {
                        /// no error
                    }
                }

                /// <summary>
                /// Integer percentage, truncated: 153600 copied of 409600 gives 0.375 × 100 = 37.5,
                /// shown as "37%". It is only called after bytes were read, so the sum is nonzero
                /// whenever it runs.
                /// </summary>
                private void updateInfo(Int64 copied, Int64 sum)
                {
                    ms.setTlInformationSecond(string.Format("{0}%", (int)(copied / (double)sum * 100)));
                }

                /// <summary>
                /// Same search as in FileCopyWorker: the first free etray.N.log in the
                /// destination's directory, starting at 1.
                /// </summary>
                private void renameExistingLogfile(FileInfo fi)
                {
                    int i = 1;
                    while (true)
                    {
                        FileInfo newName = new FileInfo(string.Format("{0}/etray.{1}.log", fi.Directory.FullName, i));

                        if (!(newName != null && newName.Exists))
                        {
                            break;
                        }

                        i++;
                    }

                    fi.MoveTo(string.Format("{0}/etray.{1}.log", fi.Directory.FullName, i));
                }
            }
            #endregion //Helpers
        }
    }
}
