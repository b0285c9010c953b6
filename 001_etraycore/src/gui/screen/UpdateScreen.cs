/*
 * Updates the device from a USB stick in two phases. First, once the base class finds a stick,
 * processDoing() checks for an EtrayUpdate folder and runs CopyWorker on its own thread to copy
 * language, font, resource, program, instruction and cable list data into local folders. When the
 * worker reports success, update() drives a second state machine held in _updateFWScreenState:
 * wait for the stick to be removed, look for newer firmware, request the update, follow the
 * hardware state, then restart or ask for a restart. Before flashing, the screen leaves with both
 * states stored in a ScreenKeyValueMap, and initializeScreen(sea) restores them when the screen is
 * shown again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using etray_core.gui;
using etray_core.gui.screen;


using System.Diagnostics;

using System.IO;

namespace etray_core.gui.screen
{
    public class UpdateScreen : USBLogicScreen
    {      
        /// <summary>
        /// These steps run only while the base state is FINISH; most of them wait at least 3000 ms
        /// on the time field before moving on.
        /// </summary>
        private enum UpdateFWScreenState
        {
            PromptRemoveUSB,
            CheckForUpdates,
            RequestUpdate,
            Updating,
            UpdateComplete,
            NoUpdateAvailable,
            Exit,
        }
        
        private Thread copyWorkerThread;
        /// <summary>
        /// DateTime ticks of the last step change, compared through Util.lastEventOlderThan() to
        /// space the steps about 3000 ms apart.
        /// </summary>
        private long time;
        private UpdateScreen.UpdateFWScreenState _updateFWScreenState;
        /// <summary>
        /// Hardware controller singleton; it is fetched again in both initializeScreen overloads.
        /// </summary>
        private HardwareController _hw;
        /// <summary>
        /// Set once a stick has been seen in USB_UNKNOWN, so that its later removal can be noticed.
        /// </summary>
        private Boolean USBAvailable;

        public UpdateScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SoftwareUpdate, size, etrayScreen)
        {
            caption = Screen.getMessage("Update.Caption");
            _hw = HardwareControllerSingleton.getInstance();
        }


        /// <summary>
        /// Restore path after the firmware handover. Both the base State and the firmware step are
        /// read back from the map the Updating step filled, so the state machine resumes at
        /// UpdateComplete.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            ScreenKeyValueMap ma = (ScreenKeyValueMap)sea;

            state = (USBLogicScreen.State)ma.Value("State");

            _hw = HardwareControllerSingleton.getInstance();
            _updateFWScreenState = (UpdateFWScreenState)ma.Value("UpdateFWScreenState");
            
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            
            _hw = HardwareControllerSingleton.getInstance();            
        }

        public override void focus()
        {

            InformationLabel.Text = Screen.getMessage("UpdateByUsb.SoftwareUpdate");

            // The second line, asking for the stick, appears only for the TORTEDOR_SERVICE user
            // type; everyone else sees an empty line.
            InformationSecondLabel.Text = SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE ? Screen.getMessage("UpdateByUsb.InsertUsbStick"):"";

            string caption = Screen.getMessage("Language.Caption");

            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;            

            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);


            // During initial install the OK press is simulated, so the stick search starts without
            // user input.
            if (Const.initialInstall)
            {                
                this.okReleaseEvent(null, new EventArgs());
            }
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            // The base class first handles starting and cancelling the scan; the checks below act
            // on the state it may have changed.
            base.okReleaseEvent(sender, ea);

            if (state == USBLogicScreen.State.USB_UNKNOWN && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL)
            {

                CancelScreenEventArgs sea = new CancelScreenEventArgs();
                leaveScreenEvent(sea);
            }
            else if (state == USBLogicScreen.State.COPY)
            {
                //do nothing
            }
            else if (state == USBLogicScreen.State.FINISH)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Switching off is blocked only while files are being copied.
        /// </summary>
        public override Boolean possibleSwitchOff()
        {
            return !(state == USBLogicScreen.State.COPY);
        }
        
        protected override USBLogicScreen.State processDoing()
        {

            // Without an EtrayUpdate folder nothing is copied and only OK remains. Returning
            // FINISH lets update() continue with the firmware steps from the current
            // _updateFWScreenState, which for a new instance is PromptRemoveUSB, the enum's first
            // value.
            if (!checkExistEtrayUpdateDirectory())
            {
                InformationLabel.Text = Screen.getMessage("UpdateByUsb.NoUpdate");
                InformationSecondLabel.Text = Screen.getMessage("UpdateByUsb.NoUpdate.Second");

                enableNavigation(Navigation.OK,Button.OK);

                return USBLogicScreen.State.FINISH;
            }
            else
            {
                // The worker receives this screen as IMessageScreen and reports back through
                // processFinish() or processError(). Navigation is disabled before the thread
                // starts, and COPY keeps possibleSwitchOff() false until the worker reports.
                CopyWorker worker = new CopyWorker(this);

                copyWorkerThread = new Thread(worker.process);

                enableNavigation(Navigation.NONE, Button.NONE);

                copyWorkerThread.Start();

                return USBLogicScreen.State.COPY;
            }
        }

        private Boolean checkExistEtrayUpdateDirectory()
        {
            // Looks for the EtrayUpdate folder directly under the stick root returned by
            // Util.getUsbRoot().
            DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbRoot().FullName, "EtrayUpdate"));

            return usbDir != null && usbDir.Exists;          
        }

        public override void update()
        {
            // base.update() first handles the scan results (USB_NOT_AVAILABLE, USB_AVAILABLE); the
            // switch below reacts to the remaining states.
            base.update();
            switch (state)
            {
                case USBLogicScreen.State.USB_UNKNOWN:
                {
                    // Monitors for USB stick removal. The theory here is that 
                    // after the firmware as been updated and the user is 
                    // directed to remove the USB, that something has gone 
                    // wrong and the firmware update process has been abandoned.
                    // We assume they removed the USB stick and exit the screen.
                    if(Util.isUsbAvailable())
                    {
                        USBAvailable = true;
                    }
                    else if(USBAvailable)
                    {
                        CancelScreenEventArgs cancelScreenEventArgs = 
                            new CancelScreenEventArgs();
                        leaveScreenEvent(cancelScreenEventArgs);
                    }
                    break;
                }
                case USBLogicScreen.State.THREAD_FINISH:
                {
                    // Starts the delay that PromptRemoveUSB checks together with the stick's
                    // removal.
                    this.time = DateTime.Now.Ticks;

                    this.changeState(USBLogicScreen.State.FINISH);
                    this._updateFWScreenState = 
                        UpdateScreen.UpdateFWScreenState.PromptRemoveUSB;
                    break;
                }

                case USBLogicScreen.State.THREAD_ERROR :
                {
                    // A copy failure skips the firmware steps and goes straight to Exit, which
                    // switches the system off or asks for a restart.
                    this.InformationLabel.Text = Screen.getMessage("UpdateByUsb.UpdateError");
                    this.InformationSecondLabel.Text = Screen.getMessage("UpdateByUsb.Restart");
                    /* There is no button to restart the CentralBox machine at 
                     * this point but the screen should still display this 
                     * information in-case of a future update. 
                     */
                    this.InformationSecondLabel.Visible = true;

                    this._updateFWScreenState = 
                        UpdateScreen.UpdateFWScreenState.Exit;

                    this.time = DateTime.Now.Ticks;
                    this.changeState(UpdateScreen.State.FINISH);
                    break;
                }                 
            }

            // Checked after the switch, so the firmware state machine already takes its first step
            // in the same update() call that set FINISH.
            if (this.state == USBLogicScreen.State.FINISH)
            {
                switch(this._updateFWScreenState)
                {
                    default:
                    {
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.PromptRemoveUSB :
                    {
                        this.InformationLabel.Text = Screen.getMessage("UpdateByUsb.RemoveUSB");
                        // Advances only when the stick is gone and at least 3000 ms have passed
                        // since the copy finished; otherwise the prompt is shown again on the next
                        // call.
                        if (!Util.isUsbAvailable() && Util.lastEventOlderThan(this.time, 3000L))
                        {
                            this._updateFWScreenState = 
                                UpdateScreen.UpdateFWScreenState.CheckForUpdates;
                        }
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.CheckForUpdates : 
                    {
                        this.InformationLabel.Text = 
                            Screen.getMessage("UpdateByUsb.CheckFW");

                        // The current version and release are passed by ref to
                        // isFirmwareAvailable(), whose non-null result is the path of a firmware
                        // file to install.
                        byte currentFWMajor = 
                            this._hw.BoardInfo.SwVersion;
                        byte currentFWMinor = 
                            this._hw.BoardInfo.SwRelease;

                        string newFWFile = this._hw.
                            isFirmwareAvailable(ref currentFWMajor, 
                            ref currentFWMinor);

                        if (newFWFile != null)
                        {
                            // Splitting on both separator kinds keeps only the file name; for
                            // example, "dir\\sub/file.hex" yields "file.hex".
                            string[] fileparts = newFWFile.Split('\\', '/');
                            string newNwFileName = fileparts[fileparts.Length-1];

                            string newFWFilenameMajor = null, 
                                newFWFilenameMinor = null;
                            
                            Util.Format.getFWInfoFromFilename(newNwFileName, 
                                out newFWFilenameMajor, out newFWFilenameMinor);

                            // The format arguments are the running version, the running release,
                            // and the major and minor parts read from the file name, in that
                            // order.
                            this.InformationSecondLabel.Text = string.Format(
                                Screen.getMessage("UpdateByUsb.RunningFWUpdateToFW"), 
                                this._hw.BoardInfo.SwVersion, 
                                this._hw.BoardInfo.SwRelease, 
                                newFWFilenameMajor, 
                                newFWFilenameMinor);

                            this._updateFWScreenState = 
                                UpdateScreen.UpdateFWScreenState.RequestUpdate;
                        }
                        else
                        {
                            this._updateFWScreenState = 
                                UpdateScreen.UpdateFWScreenState.NoUpdateAvailable;
                        }
                        
                        // Both outcomes restart the 3000 ms delay, so the message stays readable
                        // before the next step.
                        this.time = DateTime.Now.Ticks;
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.RequestUpdate : 
                    {
                        // Gives the user 3000 ms to read which firmware is about to be installed
                        // before the update is requested.
                        if(Util.lastEventOlderThan(this.time, 3000L))
                        {
                            this._hw.requestFirmwareUpdate();
                            this._updateFWScreenState = 
                                UpdateScreen.UpdateFWScreenState.Updating;
                        }
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.Updating : 
                    {
                        // The early bootloader states keep waiting. Once the controller reports
                        // one of the later listed states, the screen saves its state and leaves
                        // with a MainScreen.FirmwareUpdate event; any other state changes nothing.
                        switch(this._hw.HardwareState)
                        {
                            case HardwareState.StartBootloader:
                            case HardwareState.Verify_SwitchToUpper64K:
                            case HardwareState.Verify_ConfirmSwitchToUpper64K:
                            {
                                break;
                            }

                            case HardwareState.ConnectToFirmware:
                            case HardwareState.EnableBootloader:
                            case HardwareState.Program:
                            case HardwareState.Verify:
                            case HardwareState.DisableBootloader:
                            {
                                this._updateFWScreenState = 
                                    UpdateScreen.UpdateFWScreenState.UpdateComplete;

                                // The map carries State (FINISH at this point) and the
                                // UpdateComplete step under this screen's key;
                                // initializeScreen(sea) reads both back.
                                ScreenKeyValueMap screenKeyValueMap = 
                                    new ScreenKeyValueMap();
                                screenKeyValueMap.Add("State",
                                    this.state);
                                screenKeyValueMap.Add("UpdateFWScreenState", 
                                    UpdateScreen.UpdateFWScreenState.UpdateComplete);
                                
                                screenKeyValueMap.ScreenKey = this.screenKey;

                                MainScreen.FirmwareUpdate screenEventArgs = 
                                    new MainScreen.FirmwareUpdate();
                                screenEventArgs.StatePersistenz = 
                                    screenKeyValueMap;
                                leaveScreenEvent(screenEventArgs);
                                break;
                            }
                        }
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.UpdateComplete : 
                    {
                        enableNavigation(Navigation.NONE, Button.NONE);
                        // Waits until the controller reports INIT_ERROR or INIT_OK. Both show a
                        // result and move to Exit; any other state keeps waiting with navigation
                        // disabled.
                        switch(this._hw.HardwareState)
                        {
                            case HardwareState.INIT_ERROR:
                            {
                                this.InformationLabel.Text = 
                                    Screen.getMessage("UpdateByUsb.UpdateFailed");

                                this._updateFWScreenState = 
                                    UpdateScreen.UpdateFWScreenState.Exit;
                                
                                this.time = DateTime.Now.Ticks;
                                break;
                            }
                            
                            case HardwareState.INIT_OK: 
                            {
                                // For example, a controller reporting version 3 and release 12
                                // appends " V3.12" to the finish text.
                                this.InformationLabel.Text = 
                                    Screen.getMessage("UpdateByUsb.UpdateFinish") 
                                    + " V" + this._hw.BoardInfo.SwVersion + "." 
                                    + this._hw.BoardInfo.SwRelease;

                                this._updateFWScreenState = 
                                    UpdateScreen.UpdateFWScreenState.Exit;

                                this.time = DateTime.Now.Ticks;
                                break;
                            }
                        }
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.NoUpdateAvailable : 
                    {
                        // Waits 3000 ms after the firmware check before showing the up-to-date
                        // message and moving to Exit.
                        if (Util.lastEventOlderThan(this.time, 3000L))
                        {
                            this.InformationLabel.Text = 
                                Screen.getMessage("UpdateByUsb.FWUpToDate");

                            this._updateFWScreenState = 
                                UpdateScreen.UpdateFWScreenState.Exit;

                            this.time = DateTime.Now.Ticks;
                        }
                        break;
                    }
                    
                    case UpdateScreen.UpdateFWScreenState.Exit : 
                    {
                        // Units recognised by isTDR3050_3090() only ask the user to restart; all
                        // others are switched off by a CM_SwitchOff CAN message.
                        if (Util.UnitDecoder.isTDR3050_3090())
                        {
                            this.InformationSecondLabel.Text = 
                                Screen.getMessage("UpdateByUsb.RestartSystem");
                        }
                        else
                        {
                            this.InformationSecondLabel.Text = 
                                Screen.getMessage("UpdateByUsb.SystemWillRestart");

                            // Resetting time resends the switch-off every 3000 ms for as long as
                            // this screen keeps being updated.
                            if (Util.lastEventOlderThan(this.time, 3000L))
                            {
                                HardwareControllerSingleton.getInstance().Connector.sendMessage(
                                    new CanMessage(Const.CAN_CMD.CM_SwitchOff));
                                this.time = DateTime.Now.Ticks;
                            }
                        }
                        break;
                    }
                    
                }
            }
        }
        
        /// <summary>
        /// Copies update data from the stick into the local folders on a worker thread. It reaches
        /// the screen only through the IMessageScreen methods it calls.
        /// </summary>
        public class CopyWorker
        {
            private IMessageScreen ms;
         
            public CopyWorker(IMessageScreen ms)
            {
                this.ms = ms;
            }
            
            public void process()
            {
                try
                {
                // Each step is padded to at least 1000 ms by waitForDefinedTime(), so its message
                // stays visible. The order is language, font, resources, program, instructions,
                // cable lists.
                long startTime = DateTime.Now.Ticks;

                ms.setTlInformation(Screen.getMessage("UpdateByUsb.Step.ProcessLanguage"));
                ms.setTlInformationSecond("");                
                processLanguage();
                waitForDefinedTime(startTime, 1000);

                startTime = DateTime.Now.Ticks;
                ms.setTlInformation(Screen.getMessage("UpdateByUsb.Step.ProcessFont"));
                processFont();
                waitForDefinedTime(startTime, 1000);

                startTime = DateTime.Now.Ticks;
                ms.setTlInformation(Screen.getMessage("UpdateByUsb.Step.ProcessResource"));
                processResources();
                waitForDefinedTime(startTime, 1000);


                startTime = DateTime.Now.Ticks;
                ms.setTlInformation(Screen.getMessage("UpdateByUsb.Step.ProcessProgram"));
                processProgram();                
                waitForDefinedTime(startTime, 1000);

                startTime = DateTime.Now.Ticks;
                ms.setTlInformation(Screen.getMessage("UpdateByUsb.Step.ProcessInstructions"));
                processInstructions();
                waitForDefinedTime(startTime, 1000);

                startTime = DateTime.Now.Ticks;
                ms.setTlInformation(Screen.getMessage("UpdateByUsb.Step.ProcessCableList"));
                processCableLists();                
                waitForDefinedTime(startTime, 1000);

                                
                // Reached only if every step succeeded; the first exception skips the remaining
                // steps and reports processError() instead.
                ms.processFinish();
                }
                catch (Exception ex)
                {
                    TraceMonitor.Debug("copy from usb stick failed: " + ex.Message);
                    ms.processError();
                }
                // Runs after success and failure alike.
                GC.Collect();
            }

            private void waitForDefinedTime(long lastEvent, long waitFor)
            {
                // Sleeps for the rest of waitFor milliseconds: a step that took 300 ms of 1000
                // sleeps about 700 ms, and a step that already took longer does not sleep.
                if (!Util.lastEventOlderThan(lastEvent, waitFor))
                {
                    //waiting                
                    Thread.Sleep(
                        (int)(waitFor
                            - ((DateTime.Now.Ticks - lastEvent) / Const.TICKS_PER_MILLISECOUND)));
                }
            }

            private void processLanguage()
            {
                TraceMonitor. Debug("update language ...");

                // Each process step reads a fixed subfolder of the update root on the stick and
                // skips a missing one with only a log line.
                DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbUpdateRoot().FullName, "Language"));

                if (usbDir == null || !usbDir.Exists)
                {
                    TraceMonitor. Debug("no language data found on usb stick");
                    return;
                }

                TraceMonitor. Debug("new language data on usb stick found, update language data");

                DirectoryInfo localDir = new DirectoryInfo(SettingsSingleton.getInstance().LanguagePath);
                // Overwrite mode: files from the stick replace local ones without a backup.
                syncDirectory(usbDir, localDir, true);
            }

            private void processFont()
            {
                TraceMonitor. Debug("update font ...");

                DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbUpdateRoot().FullName, "Font"));

                if (usbDir == null || !usbDir.Exists)
                {
                    TraceMonitor. Debug("no font data found on usb stick");
                    return;
                }

                TraceMonitor. Debug("new font data on usb stick found, update program data");

                DirectoryInfo localDir = new DirectoryInfo(SettingsSingleton.getInstance().FontPath);
                syncDirectory(usbDir, localDir, true);

            }

            private void processResources()
            {
                
                TraceMonitor.Debug("update resources ...");

                DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbUpdateRoot().FullName, "Resources"));

                if (usbDir == null || !usbDir.Exists)
                {
                    TraceMonitor.Debug("no resources data found on usb stick");
                    return;
                }

                TraceMonitor.Debug("new resources data on usb stick found, update resources data");

                DirectoryInfo localDir = new DirectoryInfo(SettingsSingleton.getInstance().ResourcePath);
                syncDirectory(usbDir, localDir, true);
            }

            private void processInstructions()
            {
                TraceMonitor. Debug("update instructions ...");

                DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbUpdateRoot().FullName, "Instructions"));

                if (usbDir == null || !usbDir.Exists)
                {
                    TraceMonitor. Debug("no instructions found on usb stick");
                    return;
                }

                TraceMonitor. Debug("new instructions on usb stick found, update resources data");

                DirectoryInfo localDir = new DirectoryInfo(SettingsSingleton.getInstance().InstructionsPath);
                syncDirectory(usbDir, localDir, true);
            }

            private void processCableLists()
            {
                TraceMonitor. Debug("update cable list definitions ...");

                DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbUpdateRoot().FullName, "CableLists"));

                if (usbDir == null || !usbDir.Exists)
                {
                    TraceMonitor. Debug("no cable list definition found on usb stick");
                    return;
                }

                TraceMonitor. Debug("new cable list definitions on usb stick found, update data");

                DirectoryInfo localDir = new DirectoryInfo(SettingsSingleton.getInstance().CableListPath);
                syncDirectory(usbDir, localDir, true);
            }

                        private void processProgram()
            {
                TraceMonitor.Debug("update program ...");

                DirectoryInfo usbDir = new DirectoryInfo(Path.Combine(Util.getUsbUpdateRoot().FullName, "Program"));
                DirectoryInfo localDir;

                if (usbDir == null || !usbDir.Exists)
                {
                    TraceMonitor. Debug("no program data found on usb stick");
                    return;
                }
                TraceMonitor.Debug("new programm data on usb stick found, update program data");

                TraceMonitor.Debug("processProgram: checking if there are hex files on USB stick");
                TraceMonitor.Flush();

                // search on USB for hex files
                // don't check specific firmware version as this might change anytime
                FileInfo[] fArray = usbDir.GetFiles("firmware_v*.*.hex");
                // Local hex files are removed only when the stick carries at least one matching
                // hex file; otherwise they are left as they are.
                if (fArray.Length > 0)
                {
                    // there are hex files on USB stick
                    // delete all hex files on our (local) application path
                    TraceMonitor.Debug("processProgram: there are files on USB stick. Deleting existing local hex files before copy from usb");                    
                    TraceMonitor.Flush();                    

                    // delete all (== no exception list)
                    Util.deleteHexFilesExcept("");
                }
                localDir = new DirectoryInfo(SettingsSingleton.getInstance().ApplicationPath);
                // No overwrite here: each existing local program file is renamed to a _bak copy
                // before the new one is copied in.
                syncDirectory(usbDir, localDir, false);
            }

            /// <summary>
            /// Recursively copies src into dest, creating folders as needed, handling subfolders
            /// first and then files. Names are lower-cased at the destination, so Fonts/Arial.TTF
            /// lands as fonts/arial.ttf. Files that exist only in dest are left untouched.
            /// </summary>
            private void syncDirectory(DirectoryInfo src, DirectoryInfo dest, Boolean overwriteFiles)
            {
                TraceMonitor. Debug(String.Format("syncronize {0} with {1}", src.FullName, dest.FullName));

                if (!dest.Exists)
                {
                    dest.Create();
                }

                foreach (DirectoryInfo dir in src.GetDirectories())
                {
                    DirectoryInfo newDestDir = new DirectoryInfo(Path.Combine(dest.FullName, dir.Name.ToLower()));

                    if (!newDestDir.Exists)
                    {
                        newDestDir.Create();
                    }

                    syncDirectory(dir, newDestDir, overwriteFiles);
                }

                foreach (FileInfo f in src.GetFiles())
                {
                    String destFilename = Path.Combine(dest.FullName, f.Name.ToLower());
                    TraceMonitor. Debug(String.Format("copy file from {0} to {1}", f.FullName, destFilename));

                    if (overwriteFiles)
                    {
                        // Passing true lets CopyTo replace an existing destination file.
                        f.CopyTo(destFilename, true);
                    }
                    else
                    {
                        FileInfo fi = new FileInfo(destFilename);

                        if (fi.Exists)
                        {
                            // For example, app.exe is moved to app.exe_bak. An older app.exe_bak
                            // is deleted first, because MoveTo throws if the target already
                            // exists.
                            String backupFilename = String.Format("{0}_bak", destFilename);

                            FileInfo backupFile = new FileInfo(backupFilename);

                            if (backupFile.Exists)
                            {
                                backupFile.Delete();
                            }

                            fi.MoveTo(backupFilename);
                        }

                        // CopyTo without overwrite would throw if the name were still taken; the
                        // move above frees it.
                        f.CopyTo(destFilename);
                    }
                }
            }
        }
    }
}
