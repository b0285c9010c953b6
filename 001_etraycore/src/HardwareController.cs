/*
 * Drives a measurement board over a CAN backend connector. A timer-driven state machine in
 * action() starts the board, can reflash its firmware page by page and verify it, and then keeps
 * the link alive. CANMessageReceivedHandler turns incoming frames into cached status signals,
 * queued signals and error logs. init() wires up the backend events and the timer, then builds the
 * capture path: an adapter feeds a pipeline of segments, and the last segment reports back to this
 * controller. The timer tick and the CAN handler both take run_Lock, so state, ispResponse and the
 * download cursor change under one lock. Callers poll NextMessage and NextError, and capture()
 * rebuilds the pipeline before each capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using etray_core.Capture;
using System.Threading;
using System.IO;
using etray_core;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// Wraps the handling of Capture for a measurement
    /// </summary>
    public class HardwareController : ITraceDataSource, ITraceDataListener, ITraceDataCollectionSource
    {	
        private static readonly Object errorQueue_Lock = new Object();
        private static readonly Object requestCaptureJob_Lock = new Object();
        private static readonly Object messageQueue_Lock = new Object();
        /// <summary>
        /// run_Lock is the lock that action(), the CAN receive handler, the Flags property and the
        /// queue accessors all take.
        /// </summary>
        private static readonly Object run_Lock = new Object();
        /// <summary>
        /// Tokens that getInitErrorCode has already given the startup error to. A token listed here
        /// gets InitErrorCode.None from then on.
        /// </summary>
        List<object> startupErrorReported = new List<object>();

        /// <summary>
        /// Eventual Error on HardwareController
        /// </summary>
        public enum ErrorTyp
        {
            NONE,
            NO_CONNECTION,
            ERROR_FROM_BACKEND
        }

        /// <summary>
        /// Sub-steps of HardwareState.Program. PROG_START announces a page and PROG_DATA streams it
        /// in 8-byte frames. One SET/CONFIRM pair selects the upper 64K bank when page 256 is
        /// reached. The other pair selects the lower bank again once the last page is written.
        /// </summary>
        private enum DownloadPageState
        {
            PROG_START,
            PROG_DATA,
            PROG_SET_PAGE_UPPER_64K,
            PROG_CONFIRM_SET_PAGE_UPPER_64K,
            PROG_SET_PAGE_LOWER_64K,
            PROG_CONFIRM_SET_PAGE_LOWER_64K
        }

        /// <summary>
        /// Windows CE power call from coredll.dll. It is used only by the emergency reboot in
        /// ConnectToBootloader, and that branch first checks that the platform is WinCE.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SetSystemPowerState", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Created in init() if the field is still null. It carries all CAN traffic, the bridge
        /// that sets the bus rate, the ISP-mode switch and the Remote flag.
        /// </summary>
        protected BackendConnector backendConnector;
        /// <summary>
        /// Current step of the state machine in action(). The CAN handler reads it to decide
        /// whether a frame is a bootloader reply or a board signal.
        /// </summary>
        protected HardwareState state;
        /// <summary>
        /// Latest decoded status signals. SI_SAFETY_CIRCUIT messages also overwrite lastSIState.
        /// SetupConnectToFirmware clears lastSIState so that ConnectToFirmware waits for a fresh
        /// one.
        /// </summary>
        protected IOBoard.State lastSIState;
        protected IOBoard.BoardInfo lastSIBoardInfo; 
        IOBoard.SafetyCircit lastSISafetyCircit;
        IOBoard.HVInfo lastSIHVInfo;
        protected IOBoard.LVInfo lastSILVInfo;
        /// <summary>
        /// Created when the first error is logged, and set back to null by NextError once it runs
        /// empty. All readers treat null as an empty queue.
        /// </summary>
        Queue<IOBoard.ErrorLog> errorQueue = null;
        /// <summary>
        /// Signals for consumers, drained through NextMessage. Both the CAN handler and
        /// HandleTraceDataUpdated add to it.
        /// </summary>
        Queue<IOBoard.Signal> messageQueue = new Queue<IOBoard.Signal>();
        /// <summary>
        /// DateTime ticks of the last CAN message or TDR trace received. INIT_OK checks it to
        /// decide when to send keep-alive requests and when to declare the link lost.
        /// </summary>
        long lastMessageReceived;
        /// <summary>
        /// Set when INIT_OK sends a small state request and cleared by any non-bootloader message,
        /// so at most one keep-alive request is outstanding.
        /// </summary>
        bool liveRequestSend;
        /// <summary>
        /// Windows Forms timer whose Tick event calls action(). Its Interval is lowered to 10 for
        /// programming and set to 100 when the download ends or fails.
        /// </summary>
        System.Windows.Forms.Timer timer;

        /// <summary>
        /// Bit 0x2000 (8192) of the SI_STATE flags. EnableBootloader waits for this bit to be set,
        /// and DisableBootloader waits for it to clear.
        /// </summary>
        const int STATE_EN_BOOTLOADER = 8192;

        /// <summary>
        /// Fixed by determinePowerSupplyType, which acts only while the value is Unknown. It also
        /// decides which thresholds _batteryChargeQuantizer uses.
        /// </summary>
        Const.PowerSupplyType pst;
        protected SignalUtils.Quantizer<BatteryChargeLevel> _batteryChargeQuantizer;
        
        /// <summary>
        /// Last startup error recorded by processStartupError; getInitErrorCode hands it out.
        /// </summary>
        InitErrorCode initError;
        /// <summary>
        /// Holds the firmware image as page data keyed by page base address. It is created when a
        /// differing hex file is found and is kept across the bootloader states.
        /// </summary>
        CanDownloader canDownloader;
        /// <summary>
        /// Set by cancelVerify. Verify then stops after the current page and starts the
        /// application.
        /// </summary>
        bool bCancelVerify;
        /// <summary>
        /// Deadline or earliest time for the current state's next move. Each state sets it on
        /// entry, and most states treat passing it as a timeout.
        /// </summary>
        DateTime timeToDoNextStep;
        DownloadPageState downloadPageState;
        /// <summary>
        /// Latest reply with CAN id below 7 received during the bootloader states. Each request
        /// clears it within the same locked step, and the handler waits for that lock, so a
        /// non-null value is an answer to the request just sent.
        /// </summary>
        CanMessage ispResponse;
        /// <summary>
        /// Time of the next repeated state request in ConnectToFirmware, 500 ms after the previous
        /// one.
        /// </summary>
        DateTime retry;
        /// <summary>
        /// Set once verification has passed and the application has been started. ConnectToFirmware
        /// and ConnectToBootloader then finish the update rather than begin a new one.
        /// requestFirmwareUpdate clears it.
        /// </summary>
        bool finishDownload;
        List<TDRTraceEventArgs> lastTraceEvents = new List<TDRTraceEventArgs>();
        /// <summary>
        /// Download cursor. page is the index of the page being written or verified, frame is the
        /// byte offset inside p, and p holds that page's data from canDownloader.
        /// </summary>
        uint page;
        uint frame;
        byte[] p;
        /// <summary>
        /// Counts CAN interface reinitialisations after bootloader timeouts. Once it reaches 2,
        /// ConnectToBootloader turns to a reboot or an error instead.
        /// </summary>
        uint cntReinitialisationCanController;

        public int flags;

        #region Trace data handling

        /// <summary>
        /// The factory creates the adapter for the configured board type, and the adapter also
        /// serves as _traceDataSource. _pipeline is rebuilt for each capture, and _traceDataSink is
        /// this controller, set in init().
        /// </summary>
        protected AbstractCaptureAdapter _abstractCaptureAdapter;
        protected ITraceDataNotifier _traceDataSource;
        protected List<AbstractPipelineSegment> _pipeline;
        protected ITraceDataListener _traceDataSink;

        /// <summary>
        /// Copy of the trace data handed over by the last pipeline notification. CloneTraceData and
        /// CloneTraceDataList return clones of its entries.
        /// </summary>
        protected List<Util.TraceData> _traceDataList = new List<Util.TraceData>();
        #endregion

        #region event handling

        public virtual void HandleTraceDataUpdated(object sender, EventArgs ea)
        {
            // The sender must implement ITraceDataNotifier. The stored list is replaced by the
            // sender's clone, and a non-null signal is queued for NextMessage.
            ITraceDataNotifier source = sender as ITraceDataNotifier;
            IOBoard.Signal signal = source.GetSignal();
            _traceDataList = source.CloneTraceDataList();

            if (signal != null)
            {
                messageQueue.Enqueue(signal);
            }
        }

        protected bool capableOfCANAutobaud()
        {
            // All three conditions are needed: a MULTISHOT capture board, a WinCE kernel version
            // of at least 207 as returned by Util, and a WinCE device. When this is true,
            // SettingsSent switches the bus to full speed and ResetPerformed sets the bridge back
            // to 250K.
            bool bMultiShot = (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT );
            return (bMultiShot && WinCECapableOfCANAutobaud() && Util.isWinCEDevice());
        }
        protected bool WinCECapableOfCANAutobaud()
        {
            return (Util.getWinCEKernelVersionMajorMinor() >= 207);
        }

        #endregion

        #region BackendConnector special handling

        protected void handle_receivedTdrTrace(object sender, TDRTraceEventArgs ttea)
        {
            // A received trace counts as a sign of life just like a CAN message, for the INIT_OK
            // timeouts.
            updateLastMessageReceived();
        }

        public Util.TraceData CloneTraceData() {
            // Needs at least one entry; on an empty list the indexer throws.
            return _traceDataList[0].clone();
        }

        public List<Util.TraceData> CloneTraceDataList()
        {
            // Each entry is cloned, so callers can change the result without touching the
            // controller's copy.
            List<Util.TraceData> traceDataList = new List<Util.TraceData>();
            foreach (Util.TraceData traceData in this._traceDataList)
            {
                traceDataList.Add(traceData.clone());
            }
            return traceDataList;
        }

        #endregion

        public virtual void updateLastMessageReceived() {
            
            lastMessageReceived = System.DateTime.Now.Ticks;
        }
        public void init()
        {
            // A connector already placed in the protected field is kept.
            if (backendConnector == null)
            {
                backendConnector = new BackendConnector();
            }
            // CAN messages go both to this controller's handler and to CanLogger. TDR traces only
            // refresh the receive time.
            backendConnector.receivedCANMessages += CANMessageReceivedHandler;
            backendConnector.receivedTdrTrace += this.handle_receivedTdrTrace;
            backendConnector.receivedCANMessages += CanLogger.CanMessageReceived;
            backendConnector.sentCANMessages += CanLogger.CanMessageSent;


            timer = new System.Windows.Forms.Timer();
            timer.Tick += new EventHandler(
                delegate(object sender, EventArgs ea)
                {
                    action();
                }
                );
            // Starting as available with a fresh receive time keeps INIT_OK from seeing the link
            // as lost before the first message.
            this.HardwareAvailable = true;
            this.lastMessageReceived = System.DateTime.Now.Ticks;
            timer.Enabled = true;

            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            // The UNDEFINED state does not query the bridge until this two-second mark has passed.
            timeToDoNextStep = System.DateTime.Now.AddSeconds(2);

            // The sink must be set before capture() rebuilds the pipeline, because bindPipeline
            // attaches the pipeline's last segment to it.
            _traceDataSink = this;
            this.initDataPipeline();
        }

        protected void initDataPipeline()
        {
            // The old adapter unsubscribes from the TDR transceiver, and the old source releases
            // the pipeline's first segment. Then a new adapter is built on Connector and attached
            // to the existing pipeline, if there is one. On the first call both old objects are
            // null, and the unbind helpers return at once.
            ITDRTransceiverSubscriber tdrSubscriber = this._abstractCaptureAdapter;
            unbindTDRTransceiverFromTraceDataSource(tdrSubscriber);
            unbindTraceDataSourceFromPipeline(this._traceDataSource, this._pipeline);
            this.createCaptureAdapter();
            this.createTraceDataSource();
            bindTraceDataSourceToPipeline(this._traceDataSource, this._pipeline);
        }

        protected void unbindTDRTransceiverFromTraceDataSource(ITDRTransceiverSubscriber tdrSubscriber) {
            if (tdrSubscriber == null) {
                return;
            }
            tdrSubscriber.unsubscribeFromTDRTransceiver();
        }

        protected void unbindTraceDataSourceFromPipeline(ITraceDataNotifier src, List<AbstractPipelineSegment> pipeline) {
            if (pipeline == null) {
                return;
            }
            if (src == null) {
                return;
            }
            // Only the link from the source to the first segment is removed; the link from the
            // last segment to the sink stays in place.
            src.removeTraceDataListener(pipeline.First());
        }

        protected void createCaptureAdapter()
        {
            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            ITDRTransceiver tdrTransceiver = this.Connector;
            // The factory picks the adapter from the configured capture board type and uses the
            // connector as its TDR transceiver.
            this._abstractCaptureAdapter = AbstractCaptureAdapterFactory.createCaptureAdapter(captureBoardType, tdrTransceiver);
        }
        protected void createTraceDataSource()
        {
            // The adapter is itself the notifier that the pipeline listens to.
            this._traceDataSource = this._abstractCaptureAdapter;
        }
        protected void bindTraceDataSourceToPipeline(ITraceDataNotifier src, List<AbstractPipelineSegment> pipeline)
        {
            if (pipeline == null)
            {
                return;
            }
            // src must not be null. initDataPipeline calls this right after createTraceDataSource
            // has set it.
            src.addTraceDataListener(pipeline.First());
        }


        public BackendConnector Connector
        {
            get { return backendConnector; }
        }

        /// <summary>
        /// The shared controller, as handed out by HardwareControllerSingleton.
        /// </summary>
        public static HardwareController getInstance()
        {
            return HardwareControllerSingleton.getInstance();
        }

        public InitErrorCode getInitErrorCode(object reportOnceToMe)
        {
            // Each token gets the error once. The first call with a given object returns the error
            // and records the object, and later calls with that object return None. With a null
            // token the error comes back every time. Example: two views pass themselves as tokens,
            // and each sees TimeoutSendSettings once and None afterwards.
            if (InitErrorCode.None == this.initError)
            {
                return this.initError;
            }
            if (null != reportOnceToMe)
            {
                if (this.startupErrorReported.Contains(reportOnceToMe))
                {
                    return InitErrorCode.None;
                }
                this.startupErrorReported.Add(reportOnceToMe);
            }
            return this.initError;
        }

        public virtual void captureStop(bool keepPowerOn) {
            // Delegates to the current adapter, so initDataPipeline must have run first, as init()
            // does.
            this._abstractCaptureAdapter.captureStop(keepPowerOn);
        }

        public virtual void capture(CaptureParameters captureParameters)
        {
            // The pipeline is rebuilt from the parameters before the adapter starts, so the new
            // capture's data runs through segments set up for it.
            updatePipeline(captureParameters);
            this._abstractCaptureAdapter.capture(captureParameters);
        }

        #region private Capture helper methods

        protected void updatePipeline(CaptureParameters captureParams)
        {
            // The old pipeline is detached from the source and the sink, PipelineFactory builds a
            // new one for the parameters, and the new one is attached in its place.
            unbindPipeline(this._traceDataSource, this._pipeline, this._traceDataSink);
            createPipeline(captureParams);
            bindPipeline(this._traceDataSource, this._pipeline, this._traceDataSink);
        }

        protected void unbindPipeline(ITraceDataNotifier src, List<AbstractPipelineSegment> pipeline, ITraceDataListener sink) {
            // A null pipeline means none has been built yet, as on the first capture; nothing is
            // detached then.
            if (pipeline == null)
            {
                return;
            }
            src.removeTraceDataListener(pipeline.First());
            pipeline.Last().removeTraceDataListener(sink);
        }
        
        protected void createPipeline(CaptureParameters captureParams)
        {
            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            PipelineParameterAdapter pipelineParameterAdapter = new PipelineParameterAdapter( captureParams );
            // The factory receives the board type and the capture parameters wrapped in a
            // PipelineParameterAdapter.
            this._pipeline = PipelineFactory.CreatePipeline(captureBoardType, pipelineParameterAdapter);
        }

        protected void bindPipeline(ITraceDataNotifier src, List<AbstractPipelineSegment> pipeline, ITraceDataListener sink)
        {
            if (pipeline == null)
            {
                return;
            }
            // The source feeds the first segment and the last segment notifies the sink.
            this._traceDataSource.addTraceDataListener(this._pipeline.First());
            this._pipeline.Last().addTraceDataListener(this._traceDataSink);
        }

        #endregion


        /// <summary>
        /// Callback for CAN messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CANMessageReceivedHandler(object sender, CanEventArgs e)
        {
            // Runs under run_Lock, the same lock as action(), so a reply cannot arrive halfway
            // through a state step. Every frame refreshes the receive time first, even one that is
            // dropped afterwards.
            lock (run_Lock)
            {
                lastMessageReceived = System.DateTime.Now.Ticks;
                switch (state)
                {
                    case HardwareState.ConnectToBootloader:
                    case HardwareState.StartBootloader:
                    case HardwareState.Program:
                    case HardwareState.Verify:
                    case HardwareState.Verify_SwitchToUpper64K:
                    case HardwareState.Verify_ConfirmSwitchToUpper64K:
                        // In the bootloader states only frames with an id below 7 are kept, as the
                        // reply for action(). All other frames are dropped and nothing is queued.
                        if (e.CanEvent.data.id < 7)
                        {
                            ispResponse = new CanMessage((int)e.CanEvent.data.id, e.CanEvent.data.msg);
                        }
                        break;
                    default:
                        // Any board message ends the pending keep-alive request. It also marks the
                        // hardware available again after the link was lost.
                        liveRequestSend = false;
                        this.HardwareAvailable = true;
                        // The CAN id is read as the signal type. When fromDataMessage returns
                        // null, nothing is queued and no cached status changes.
                        IOBoard.Signal signal = IOBoard.fromDataMessage((Const.Signal)(int)e.CanEvent.data.id, e.CanEvent.data.msg);
                        if (signal == null)
                        {
                            return;
                        }
                        // The signal is queued for consumers before the switch below updates the
                        // cached status.
                        messageQueue.Enqueue(signal);

                        switch (signal.SignalTyp)
                        {
                            case Const.Signal.SI_STATE:
                                this.lastSIState = (IOBoard.State)signal;
                                // Flags come from SI_STATE. The EnableBootloader,
                                // DisableBootloader and full-speed steps test bits in them.
                                this.Flags = ((IOBoard.State)signal).Flags;
                                break;
                            case Const.Signal.SI_BOARDINFO:
                                this.lastSIBoardInfo = (IOBoard.BoardInfo)signal;
                                break;
                            case Const.Signal.SI_SAFETY_CIRCUIT:
                                this.lastSISafetyCircit = (IOBoard.SafetyCircit)signal;
                                // A safety-circuit signal can be assigned to IOBoard.State and
                                // replaces the cached state, so readers of HVState and Flags see
                                // it.
                                this.lastSIState = this.lastSISafetyCircit;
                                this.updateMeasurementAbortReason(this.lastSISafetyCircit);
                                break;
                            case Const.Signal.SI_HVINFO:
                                this.lastSIHVInfo = (IOBoard.HVInfo)signal;
                                break;
                            case Const.Signal.SI_LVINFO:
                                this.lastSILVInfo = (IOBoard.LVInfo)signal;
                                // The supply type is decided only once a battery voltage of at
                                // least 3.0 is reported on a unit that supports a battery. Lower
                                // readings leave it Unknown.
                                if ((this.lastSILVInfo.BattVoltage >= 3.0) && (this.SupportsBattery))
                                {
                                    this.determinePowerSupplyType();
                                }
                                break;
                            case Const.Signal.SI_ERRORLOG:
                                IOBoard.ErrorLog error = (IOBoard.ErrorLog)signal;
                                // Logs the error, may set HardwareErrorOccured, and queues the
                                // error for NextError.
                                processSystemError(error);
                                break;
                            case Const.Signal.SI_SWITCHOFF:
                                this.HardwareSwitchOff = true;
                                break;
                            case Const.Signal.SI_TDRSTART:
                                // do nothing here - handle in TDRTransceiverLC
                                break;
                            case Const.Signal.SI_SELFTEST:
                                // do nothing here - handle in TDRTransceiverLC
                                break;
                            case Const.Signal.SI_TDRTRIGGERED:
                                // do nothing here - handle in TDRTransceiverLC
                                break;
                            case Const.Signal.SI_Aquire:
                                // Puts the connector in remote mode. INIT_OK sends no keep-alive
                                // requests while it is set.
                                backendConnector.Remote = true;
                                break;

                        }
                        break;
                }
            }
        }

        private void updateMeasurementAbortReason(IOBoard.SafetyCircit safetyCircuit)
        {
            // SC_RESERVE4 marks that no reason has been recorded, so only the first reason is kept
            // until resetMeasurementAborted. Disabled and none safety values never count.
            if (this.measurmentAbortedBy != Const.Security.SC_RESERVE4 )
            {
                return;
            }
            if (safetyCircuit.Safety == Const.Security.SC_DISABLED || safetyCircuit.Safety == Const.Security.SA_NONE)
            {
                return;
            }
            // Under SC_HVON no reason is recorded, whatever the HV state; the checks below only
            // end the method early.
            if (safetyCircuit.Safety == Const.Security.SC_HVON)
            {
                if (safetyCircuit.HVState == Const.HVState.ST_HVON ||
                    safetyCircuit.HVState == Const.HVState.ST_HVON_DISCHARGED)
                {
                    return;
                }
                else
                {
                    // Automatic bridge-cycle from ST_HVON to ST_DANGER
                    // the safety circuit is aborted by himself but is not set up as measurement abort reason
                    if (safetyCircuit.HVState == Const.HVState.ST_DANGER)
                    {
                        return;
                    }
                }
            }
            else
            {
                // SC_CAPOVP is recorded in any HV state. Other safety values count only in the
                // listed HV states. Example: another value together with ST_HVREADY is recorded,
                // but together with ST_HVOFF it is not, because ST_HVOFF is not in the list.
                if (safetyCircuit.Safety == Const.Security.SC_CAPOVP)
                {
                    this.measurmentAbortedBy = safetyCircuit.Safety;
                    return;
                }
                switch (safetyCircuit.HVState)
                {
                    case Const.HVState.ST_HVREADY:
                    case Const.HVState.ST_HVON_DISCHARGED:
                    case Const.HVState.ST_HVON:
                    case Const.HVState.ST_MALFUNCTION:
                    case Const.HVState.ST_DANGER:
                    case Const.HVState.ST_DISCHARGING:
                    case Const.HVState.ST_HVON_DISCHARGING:
                    case Const.HVState.ST_HVOFF_TDR:
                        this.measurmentAbortedBy = safetyCircuit.Safety;
                        break;
                }
            }
        }

        protected void determinePowerSupplyType()
        {
            // The first qualifying LV reading fixes the type for the object's lifetime. A voltage
            // at or above Const.BatteryDiff12V24VPSupply means 24 V and anything lower means 12 V.
            // The SmartThump 16, 25 and 16_20V2 units get their own 12 V thresholds.
            if (this.pst == Const.PowerSupplyType.Unknown)
            {
                if (this.LVInfo.BattVoltage >= Const.BatteryDiff12V24VPSupply)
                {
                    this.pst = Const.PowerSupplyType.V24;
                    this._batteryChargeQuantizer = new SignalUtils.Quantizer<BatteryChargeLevel>(Const.Battery24VThresholds);
                }
                else
                {
                    this.pst = Const.PowerSupplyType.V12;
                    SettingsSingleton.getInstance();
                    if ((Util.UnitDecoder.isSmartThump16() || Util.UnitDecoder.isSmartThump25() || Util.UnitDecoder.isSmartThump16_20V2()))
                    {
                        this._batteryChargeQuantizer = new SignalUtils.Quantizer<BatteryChargeLevel>(Const.Battery12VThresholdsST16);
                    }
                    else
                    {
                        this._batteryChargeQuantizer = new SignalUtils.Quantizer<BatteryChargeLevel>(Const.Battery12VThresholds);
                    }
                }
            }
        }

        public Boolean SupportsBattery
        {
            get
            {
                // Battery support is off for the TDR3050 and TDR3060 unit types and for the
                // single-stage MThump5.
                return SettingsSingleton.getInstance().UnitSettings.UnitType != Const.UnitType.UN_TDR3050
                    && SettingsSingleton.getInstance().UnitSettings.UnitType != Const.UnitType.UN_TDR3060
                    && !Util.UnitDecoder.isMThump5_SingleStage();
            }
        }

        public Const.PowerSupplyType PowerSupplyType
        {
            get { return this.pst; }
        }

        public BatteryChargeLevel BatteryChargeLevel
        {
            get
            {
                // While the supply type is Unknown no quantizer exists, so Unknown is returned.
                // Otherwise the voltage is rounded to one decimal first, for example 12.46 to
                // 12.5. It is then mapped to a level by the thresholds chosen in
                // determinePowerSupplyType.
                if (this.pst == Const.PowerSupplyType.Unknown)
                {
                    return BatteryChargeLevel.Unknown;
                }
                return _batteryChargeQuantizer.Quantize(Math.Round(this.LVInfo.BattVoltage, 1));
            }
        }

        public List<TDRTraceEventArgs> LastTraceEvents
        {
            get { return this.lastTraceEvents; }
        }

        public int PageProgress
        {
            get
            {
                int page;
                // Read under run_Lock because action() advances page on the timer tick.
                lock (run_Lock)
                {
                    page = (int)this.page;
                }
                return page;
            }
        }

        public int PagesOverall
        {
            get
            {
                // Zero until a downloader with page data exists. Together with PageProgress it
                // gives the progress of programming and of verification.
                if (canDownloader == null || canDownloader.pageBaseAddressToDataHash == null)
                {
                    return 0;
                }
                return canDownloader.pageBaseAddressToDataHash.Count;
            }
        }

        public void cancelVerify()
        {
            // Only the Verify state reads this flag, and entering verification clears it.
            bCancelVerify = true;
        }

        #region PowerManagement - Reboot Counter

        /// <summary>
        /// get Reboot Counter
        /// </summary>
        /// <returns>Reboot Counter (Between 0 and 2), 0 on error</returns>
        private int getRebootCnt()
        {
            // The counter lives in reboot.cnt under the config path. A missing file, an empty file
            // or a first line that is not a byte number all give 0.
            System.IO.FileInfo fi = new System.IO.FileInfo(SettingsSingleton.getInstance().ConfigPath + "\\reboot.cnt");
            if (!fi.Exists)
            {
                return 0;
            }
            System.IO.StreamReader sr = new System.IO.StreamReader(fi.FullName);
            string line = sr.ReadLine();
            sr.Close();
            if (null == line)
            {
                return 0;
            }
            try
            {
                byte rebootCnt = byte.Parse(line);
                return rebootCnt;
            }
            catch(Exception){}
            return 0;
        }

        /// <summary>
        /// save Reboot Counter
        /// </summary>
        /// <param name="cnt">Reboot Counter (Between 0 and 2)</param>
        private void setRebootCnt(int cnt)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(SettingsSingleton.getInstance().ConfigPath + "\\reboot.cnt");
            try
            {
                // A count of zero deletes the file instead of writing 0. Any IO failure is
                // ignored, and the stored counter then stays as it was.
                if (0 == cnt)
                {
                    if (!fi.Exists)
                    {
                        return;
                    }
                    fi.Delete();
                    return;
                }
                System.IO.StreamWriter sw = new System.IO.StreamWriter(fi.FullName);
                sw.WriteLine(string.Format("{0}",cnt));
                sw.Flush();
                sw.Close();
            }
            catch(Exception){}
        }

        #endregion

        #region Firmware Update

        public string isFirmwareAvailable(ref byte version, ref byte release)
        {
            // The board's version and release are only read here. Any difference from the newest
            // file, higher or lower, makes that file the one to load.
            string filename = null;
            byte filehexversion = 0;
            byte filehexrelease = 0;
            // Backup copies are removed first. Later, every hex file except the newest is deleted
            // whether an update is needed or not, so at most one image stays in the firmware path.
            HardwareController.deleteHexBakFiles();
            FileInfo newestHexFileInfo = findNewestHexFileInfo();
            if (null == newestHexFileInfo)
            {
                //  no firmware to update
                TraceMonitor.Debug( "isFirmwareAvailable: no firmware to update" );
                TraceMonitor.Flush();
                return null;
            }
            this.extractedHexFilenameInfo(newestHexFileInfo.Name, ref filehexversion, ref filehexrelease);
            TraceMonitor.Debug("isFirmwareAvailable: checking if " + newestHexFileInfo.Name + " is different from " + version + "." + release);
            TraceMonitor.Flush();
            if (version != filehexversion || release != filehexrelease)
            {
                TraceMonitor.Debug("isFirmwareAvailable: " + newestHexFileInfo.Name + " is different than " + version + "." + release );
                TraceMonitor.Flush();
                // When the versions match, filename stays null and the caller moves on to sending
                // settings.
                filename = newestHexFileInfo.FullName;
            }
            //  delete the hex files
            TraceMonitor.Debug("isFirmwareAvailable: deleting all files except " + newestHexFileInfo.Name);
            TraceMonitor.Flush();
            Util.deleteHexFilesExcept(newestHexFileInfo.FullName);
            TraceMonitor.Debug("isFirmwareAvailable: will load file " + filename + " at next opportunity");
            TraceMonitor.Flush();
            return filename;
        }

        public static void deleteHexBakFiles()
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(SettingsSingleton.getInstance().FirmwarePath);
            // A failed deletion is ignored and the loop goes on with the next file.
            System.IO.FileInfo[] files = dir.GetFiles("firmware_v*.*.hex_bak");
            TraceMonitor.Debug("deleteHexBakFiles: There are " + files.Length + " to delete");
            TraceMonitor.Flush();
            if (files.Length > 0)
            {
                foreach (System.IO.FileInfo fileInfo in files)
                {
                    try
                    {
                        TraceMonitor.Debug("deleteHexBakFiles: Deleting file " + fileInfo.Name);
                        TraceMonitor.Flush();
                        System.IO.File.Delete(fileInfo.FullName);
                    }
                    catch (Exception) { }
                }
            }
        }

        private FileInfo findNewestHexFileInfo()
        {
            FileInfo newestHexFileInfo = null;
            DirectoryInfo dir = new DirectoryInfo(SettingsSingleton.getInstance().FirmwarePath);
            FileInfo[] files = dir.GetFiles("firmware_v*.*.hex");
            TraceMonitor.Debug("findNewestHexFileInfo: Finding latest hex file in path:" + dir.FullName);
            TraceMonitor.Flush();
            if (files.Length > 1)
            {
                TraceMonitor.Debug("findNewestHexFileInfo: found more than 1 hex file");
                TraceMonitor.Flush();
                byte currentFileHexVersion = 0;
                byte currentFileHexRelease = 0;
                byte fileHexVersion;
                byte fileHexRelease;
                foreach (FileInfo fileInfo in files)
                {
                    fileHexVersion = 0;
                    fileHexRelease = 0;
                    TraceMonitor.Debug("findNewestHexFileInfo: found file " + fileInfo.FullName);
                    TraceMonitor.Flush();
                    if (this.extractedHexFilenameInfo(fileInfo.Name, ref fileHexVersion, ref fileHexRelease))
                    {
                        // The highest version wins and release breaks ties, so 3.9 beats 3.2 and
                        // 4.0 beats 3.9. Names that do not parse are skipped. The comparison is
                        // strict and starts from 0.0, so with several matches a file named 0.0 is
                        // never picked.
                        if (fileHexVersion > currentFileHexVersion ||
                            (fileHexVersion == currentFileHexVersion && fileHexRelease > currentFileHexRelease))
                        {
                            currentFileHexVersion = fileHexVersion;
                            currentFileHexRelease = fileHexRelease;
                            newestHexFileInfo = fileInfo;
                        }
                    }
                }
            }
            else if (files.Length == 1)
            {
                TraceMonitor.Debug("findNewestHexFileInfo: found only one file: " + files[0].FullName);
                TraceMonitor.Flush();
                // A single match is returned without parsing its name.
                newestHexFileInfo = files[0];
            }
            return newestHexFileInfo;
        }

        private bool extractedHexFilenameInfo(string hexFilename, ref byte version, ref byte release)
        {
            int prefix_sfx = Const.STR_HEXFILE_BASENAME.Length;
            // The middle of the name, between Const.STR_HEXFILE_BASENAME and
            // Const.STR_HEXFILE_FILENAME_EXT, is cut out by length alone. It must split at '.'
            // into exactly two parts. For example, a middle part of "3.12" gives version 3 and
            // release 12.
            int ver_rel_sfx = hexFilename.Length - Const.STR_HEXFILE_BASENAME.Length - Const.STR_HEXFILE_FILENAME_EXT.Length;
            string ver_rel = hexFilename.Substring(prefix_sfx, ver_rel_sfx);
            string[] ver_rel_arr = ver_rel.Split(new char[] { '.' });
            if (ver_rel_arr.Length != 2)
            {
                return false;
            }
            try
            {
                version = byte.Parse(ver_rel_arr[0]);
                release = byte.Parse(ver_rel_arr[1]);
            }
            catch (Exception) { }
            // Returns true whenever there are two parts. If byte.Parse throws, the exception is
            // caught and version and release keep whatever they already held.
            return true;
        }
        #endregion

        public void changeBaudRate(Const.CANBaudRateLabel newBaudRate)
        {
            // The command goes to the board before the bridge switches, so it travels at the rate
            // the board is still using; the state request afterwards goes out at the new rate.
            // Full speed sends 0x01 in the second data byte and sets the bridge to 1 Mbit/s. Any
            // other label sends all-zero bytes and sets 250K.
            if (Const.CANBaudRateLabel.FullSpeed == newBaudRate)
            {
                backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SET_BAUDRATE, new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }));
                backendConnector.Bridge.changeBaudRate(BridgeConnector.CANBaudRate.BAUD_RATE_1MBPS);
            }
            else
            {
                backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SET_BAUDRATE, new byte[8]));
                backendConnector.Bridge.changeBaudRate(BridgeConnector.CANBaudRate.BAUD_RATE_250K);
            }
            backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE));
        }

        /// <summary>
        /// Entry point for every action
        /// </summary>
        private void action()
        {
            // Runs on each timer tick under run_Lock and performs one step for the current state.
            // Waits are made by comparing DateTime.Now with timeToDoNextStep or retry on later
            // ticks.
            lock (run_Lock)
            {
                switch (state)
                {
                    case HardwareState.UNDEFINED:
                        // Waits until the bridge exists and the two seconds set in init() have
                        // passed. It then follows the bridge's reader/writer state, checking once
                        // a second while it starts up.
                        if (backendConnector.Bridge != null && System.DateTime.Now > timeToDoNextStep)
                        {
                            switch (backendConnector.Bridge.getReaderWriterState())
                            {
                                case BackendConnector.ReaderWriterStates.UNDEFINED:
                                    backendConnector.Bridge.startupInterface();
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(1);
                                    break;
                                case BackendConnector.ReaderWriterStates.INIT:
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(1);
                                    break;
                                case BackendConnector.ReaderWriterStates.RUNNING:
                                    // Once the bridge is running, the board is asked to acquire
                                    // and report its state. ConnectToFirmware then has 4 seconds,
                                    // with a state request every 500 ms.
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_Aquire));
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE));
                                    state = HardwareState.ConnectToFirmware;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(4);
                                    retry = System.DateTime.Now.AddMilliseconds(500);
                                    break;
                                case BackendConnector.ReaderWriterStates.ERROR:
                                    state = HardwareState.INIT_ERROR;
                                    processStartupError(InitErrorCode.BackendConnector);
                                    break;
                            }
                        }
                        break;

                    case HardwareState.ConnectToFirmware:
                        // wait until 4 seconds elapsed to get a SI_STATE message
                        if (null == lastSIState || null == lastSIBoardInfo)
                        {
                            // Both SI_STATE and SI_BOARDINFO must have arrived. If they have not
                            // by the deadline, the controller moves to the bootloader. The
                            // exception is right after a finished download, when the missing
                            // answer becomes a startup error.
                            if (System.DateTime.Now > timeToDoNextStep)
                            {
                                if (finishDownload)
                                {
                                    // HardwareState.DisableBootloader failed
                                    state = HardwareState.INIT_ERROR;
                                    processStartupError(InitErrorCode.FirmwareBootupFailedAfterUpdate);
                                }
                                else
                                {
                                    state = HardwareState.ConnectToBootloader;
                                    ispResponse = null;
                                    backendConnector.IspMode = true;
                                    // In ISP mode the bootloader is addressed with a select-node
                                    // frame, and ConnectToBootloader waits 5 seconds for its
                                    // reply.
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_SELECT_NODE, new byte[] { 0xFF, }));
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(5);
                                }
                            }
                            else
                            {
                                if (System.DateTime.Now > this.retry)
                                {
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE));
                                    this.retry = System.DateTime.Now.AddMilliseconds(500);
                                }
                            }
                        }
                        else
                        {
                            // ST_NONE and ST_POWERED_UP wait for a later state, and only
                            // ST_SELFTEST_DONE moves on. Any other HV state resets the board and
                            // reconnects.
                            switch (lastSIState.HVState)
                            {
                                // Bootup Zustaende
                                case Const.HVState.ST_NONE:
                                    break;
                                case Const.HVState.ST_POWERED_UP:
                                    break;
                                case Const.HVState.ST_SELFTEST_DONE:
                                    {
                                        // After a download, a BOOTSTATE frame clears the
                                        // bootloader enable bit and DisableBootloader waits up to
                                        // 5 seconds for it. Otherwise the board's version is
                                        // compared with the newest hex file.
                                        if (finishDownload)
                                        {
                                            // HW reset after Firmware Update
                                            state = HardwareState.DisableBootloader;
                                            backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_BOOTSTATE, new byte[] { 0x00, 0x04 }));
                                            timeToDoNextStep = System.DateTime.Now.AddSeconds(5);
                                        }
                                        else
                                        {
                                            // Check Firmware available
                                            byte version = this.lastSIBoardInfo.SwVersion;
                                            byte release = this.lastSIBoardInfo.SwRelease;
                                            string filename = this.isFirmwareAvailable(ref version, ref release);
                                            if (filename != null)
                                            {
                                                // Only a downloader reporting PROGRAM starts the
                                                // update. Any other status falls through to sending
                                                // settings, just as when no file differs.
                                                canDownloader = new CanDownloader(backendConnector.sendMessage, filename);
                                                if (canDownloader.Status == CanDownloader.StatusCodes.PROGRAM)
                                                {
                                                    state = HardwareState.EnableBootloader;
                                                    // This BOOTSTATE frame sets the bootloader enable
                                                    // bit; EnableBootloader waits up to 2 seconds for it
                                                    // to show in the flags.
                                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_BOOTSTATE, new byte[] { 0x00, 0x03 }));
                                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(2);
                                                    break;
                                                }
                                            }
                                            // No Firmware Update available
                                            backendConnector.sendMessage(MessageUtil.CreateSetSettingsMessage());
                                            // SettingsSent then waits up to 60 seconds for HV off
                                            // with no action pending.
                                            state = HardwareState.SettingsSent;
                                            timeToDoNextStep = System.DateTime.Now.AddSeconds(60);
                                        }
                                    }
                                    break;
                                default:
                                    // A board in any other state is reset. ResetPerformed then
                                    // leads back to ConnectToFirmware once the 2-second deadline
                                    // has passed.
                                    backendConnector.sendMessage(MessageUtil.CreateResetMessage(false));
                                    state = HardwareState.ResetPerformed;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(2);
                                    break;
                            }
                        }
                        break;

                    case HardwareState.DisableBootloader:
                        // lastSIState is not null here, because this state is entered only from
                        // ConnectToFirmware after it arrived. Once the enable bit reads clear,
                        // settings are sent with a 30-second deadline.
                        if ((lastSIState.Flags & STATE_EN_BOOTLOADER) == 0)
                        {
                            backendConnector.sendMessage( MessageUtil.CreateSetSettingsMessage());
                            state = HardwareState.SettingsSent;
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(30);
                        }
                        else
                        {
                            if (System.DateTime.Now > timeToDoNextStep)
                            {
                                state = HardwareState.INIT_ERROR;
                                processStartupError(InitErrorCode.TimeoutDisableBootloader);
                            }
                        }
                        break;						

                    case HardwareState.SettingsSent:
                        // HV off with no action pending means the settings have taken effect. The
                        // reboot counter is cleared, the capture path is rebuilt, and the bus goes
                        // to full speed if autobaud is possible.
                        if (lastSIState.HVState == Const.HVState.ST_HVOFF && lastSIState.Action == Const.Action.AC_NONE)
                        {
                            this.setRebootCnt( 0 );
                            this.initDataPipeline();

                            if (this.capableOfCANAutobaud())
                            {
                                this.changeBaudRate(Const.CANBaudRateLabel.FullSpeed);
                                this.state = HardwareState.SwitchCANBusToFullspeed;
                            }
                            else
                            {
                                state = HardwareState.INIT_OK;
                            }
                        }
                        else
                        {
                            if (System.DateTime.Now > timeToDoNextStep)
                            {
                                state = HardwareState.INIT_ERROR;
                                processStartupError(InitErrorCode.TimeoutSendSettings);
                            }
                        }
                        break;

                    case HardwareState.SwitchCANBusToFullspeed:
                        // Flags bit 0x20000 ends the wait. The deadline is still the one
                        // SettingsSent set, 60 or 30 seconds after the settings went out.
                        if (( this.Flags & 0x20000 )== 0x20000 ){
                            this.state = HardwareState.INIT_OK;
                            break;
                        }
                        if (System.DateTime.Now > timeToDoNextStep){
                            this.state = HardwareState.INIT_ERROR;
                            this.processStartupError( InitErrorCode.TimeoutSwitchToFullspeed );
                        }
                        break;

                    case HardwareState.SwitchCANBusToNominalSpeed:
                        // Gives the bus 2 seconds at the nominal rate before reconnecting.
                        if (System.DateTime.Now > timeToDoNextStep)
                        {
                            state = HardwareState.SetupConnectToFirmware;
                        }
                        break;

                    case HardwareState.ResetPerformed:
                        // With autobaud the bridge is set back to 250K before reconnecting.
                        // Without it, reconnecting begins under the deadline set on entry to
                        // ResetPerformed.
                        if (this.capableOfCANAutobaud())
                        {
                            this.backendConnector.Bridge.changeBaudRate(BridgeConnector.CANBaudRate.BAUD_RATE_250K);
                            this.state = HardwareState.SwitchCANBusToNominalSpeed;
                            this.timeToDoNextStep = System.DateTime.Now.AddSeconds(2);
                        }
                        else
                        {
                            this.state = HardwareState.SetupConnectToFirmware;
                        }
                        break;

                    case HardwareState.SetupConnectToFirmware:
                        // Waits for the deadline set by whichever step entered ResetPerformed: 2,
                        // 4 or 5 seconds. ISP mode is switched off, and the cached state is
                        // cleared so that ConnectToFirmware waits for a fresh SI_STATE.
                        if (System.DateTime.Now > timeToDoNextStep)
                        {
                            lastSIState = null;
                            backendConnector.IspMode = false;
                            backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE));
                            state = HardwareState.ConnectToFirmware;
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(5);
                        }                        
                        break;

                    case HardwareState.INIT_OK:
                        // One small state request goes out when no message has been received or
                        // sent within 3000, none is pending, and remote mode is off. With no
                        // message received within 15000 the board is marked unavailable. Both
                        // values are passed to Util.lastEventOlderThan.
                        if ((Util.lastEventOlderThan(lastMessageReceived, 3000)) && (!liveRequestSend) &&
                            (Util.lastEventOlderThan(Connector.LastMessageSend, 3000)) && !backendConnector.Remote)
                        {
                            Connector.sendMessage(MessageUtil.CreateRequestStateSmallMessage());
                            liveRequestSend = true;
                        }
                        if (this.HardwareAvailable && Util.lastEventOlderThan(lastMessageReceived, 15000))
                        {
                            processErrorNoConnection();
                        }
                        break;

                    case HardwareState.ConnectToBootloader:
                        if (null != ispResponse)
                        {
                            // A reply is accepted when Cmd is 0 and it has at least two data
                            // bytes, the first at least 4 and the second 0x01. Any other reply is
                            // a startup error.
                            if (ispResponse.Cmd == (byte)0x00 && ispResponse.Data.Length >= 2 &&
                                ispResponse.Data[0] >= 4 && ispResponse.Data[1] == 0x01)
                            {
                                // After a completed download the application is started, and the
                                // normal reset path reconnects to it.
                                if (finishDownload)
                                {
                                    // HW reset after Firmware Update
                                    state = HardwareState.ResetPerformed;
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_START_APPLI, new byte[] { 0x03, 0x01, 0x00, 0x00 }));
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(5);
                                }
                                else
                                {
                                    // The board's version is not known here, so 0.0 is passed; any
                                    // newest file whose name is not 0.0 qualifies.
                                    byte version = 0;
                                    byte release = 0;
                                    string filename = this.isFirmwareAvailable(ref version, ref release);
                                    if (filename != null)
                                    {
                                        // A downloader made in ConnectToFirmware is reused. One is
                                        // created here only when the board went straight to the
                                        // bootloader.
                                        if (canDownloader == null)
                                        {
                                            canDownloader = new CanDownloader(backendConnector.sendMessage, filename);
                                        }
                                        switch (canDownloader.Status)
                                        {
                                            case CanDownloader.StatusCodes.PROGRAM:
                                                backendConnector.IspMode = true;
                                                state = HardwareState.Program;
                                                // Programming runs on a 10 ms tick and starts at
                                                // page 0, frame 0, with the PROG_START step.
                                                timer.Interval = 10;
                                                downloadPageState = DownloadPageState.PROG_START;
                                                frame = 0;
                                                page = 0;
                                                break;
                                            default:
                                                // Without a differing file or a PROGRAM status, the
                                                // state becomes FIRMWARE_UPDATE_REQUIRED and the
                                                // board is shown as unavailable.
                                                state = HardwareState.FIRMWARE_UPDATE_REQUIRED;
                                                processErrorNoConnection();
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        state = HardwareState.FIRMWARE_UPDATE_REQUIRED;
                                        processErrorNoConnection();
                                    }
                                }
                            }
                            else
                            {
                                state = HardwareState.INIT_ERROR;
                                processStartupError(InitErrorCode.WrongResponseFromBootloader);
                                processErrorNoConnection();
                            }
                        }
                        else
                        {
                            //  check for timeout
                            if (System.DateTime.Now > timeToDoNextStep)
                            {
                                // Antowrt nichts - versuche via CAN-Schnittstelle neu zu initialisieren
                                if (cntReinitialisationCanController < 2)
                                {
                                    // Up to two times, the CAN interface is reinitialised and the
                                    // firmware connection retried from ConnectToFirmware, with
                                    // fresh 4-second and 500 ms timers.
                                    TraceMonitor.Write("Try to reinitalise the can interface");
                                    this.cntReinitialisationCanController++;
                                    this.backendConnector.Bridge.reinitCanInterface();
                                    backendConnector.IspMode = false;
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_Aquire));
                                    backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE));
                                    state = HardwareState.ConnectToFirmware;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(4);
                                    retry = System.DateTime.Now.AddMilliseconds(500);
                                    break;
                                }
                                else
                                {
                                    //  No succesfull communication with Firmware - go into error
                                    if ("WinCE".Equals(Environment.OSVersion.Platform.ToString()))
                                    {
                                        // On WinCE, a reboot.cnt value of 0 or 1 is incremented
                                        // and a reboot requested; the break keeps the state at
                                        // ConnectToBootloader. At 2 the state becomes INIT_ERROR.
                                        // SettingsSent clears the counter after a good start,
                                        // which allows two reboots in a row.
                                        int rebootCnt = getRebootCnt();
                                        if (rebootCnt < 2)
                                        {
                                            // Only Reboot in WinCE
                                            TraceMonitor.Write(string.Format("Perform emergency reboot rebootCnt={0}", rebootCnt));
                                            setRebootCnt(rebootCnt + 1);
                                            SetSystemPowerState(null, 0x00800000, 0x00001000);
                                            break;
                                        }
                                    }
                                    state = HardwareState.INIT_ERROR;
                                    processStartupError(InitErrorCode.TimeoutConnectToBootloader);
                                }
                            }
                        }
                        break;

                    case HardwareState.EnableBootloader:
                        // When the enable bit appears, the bootloader is started and the deadline
                        // renewed before the timeout check below. A step that just succeeded is
                        // therefore not also reported as timed out.
                        if ((lastSIState.Flags & STATE_EN_BOOTLOADER) == STATE_EN_BOOTLOADER)
                        {
                            state = HardwareState.StartBootloader;
                            backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_BOOTSTATE, new byte[] { 0x00, 0x01 }));
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(2);
                        }
                        if (System.DateTime.Now > timeToDoNextStep)
                        {
                            state = HardwareState.INIT_ERROR;
                            processStartupError(InitErrorCode.TimeoutEnableBootloader);
                            processErrorNoConnection();
                        }
                        break;

                    case HardwareState.StartBootloader:
                        // After 2 seconds the bootloader is selected in ISP mode.
                        // ConnectToBootloader then runs the download with the canDownloader
                        // already created.
                        if (System.DateTime.Now > timeToDoNextStep)
                        {
                            state = HardwareState.ConnectToBootloader;
                            ispResponse = null;
                            backendConnector.IspMode = true;
                            backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_SELECT_NODE, new byte[] { 0xFF, }));
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(5);
                        }
                        break;

                    case HardwareState.Program:
                        // One sub-step runs per 10 ms tick. Each page goes through PROG_START,
                        // then PROG_DATA until all of it is sent. Page 256 first passes through
                        // the upper-bank switch, and after the last page the lower-bank switch
                        // leads into Verify.
                        switch (downloadPageState)
                        {
                            case DownloadPageState.PROG_START:
                                this.frame = 0;
                                this.p = canDownloader.pageBaseAddressToDataHash[canDownloader.PageAddr(page)] as byte[];
                                // Each page covers 256 addresses, from start to start+0xFF. Only
                                // the low 16 bits are sent, high byte first. For example, a start
                                // of 0x1200 gives 0x12, 0x00, 0x12, 0xFF after the leading 0x00.
                                uint startaddresse = canDownloader.PageAddr(page);
                                uint endaddresse = startaddresse + 0xFF;
                                CanMessage msg = new CanMessage(Const.CAN_CMD.CAN_ID_PROG_PAGE, new byte[]
                                { 
                                    0x00,
                                    (byte)((startaddresse >> 8) & 0xFF),
                                    (byte)(startaddresse & 0xff),
                                    (byte)((endaddresse >> 8 ) & 0xFF),
                                    (byte)(endaddresse & 0xff)
                                } );
                                ispResponse = null;
                                backendConnector.sendMessage(msg);
                                // PROG_DATA waits up to 3 seconds for the bootloader's answer to
                                // this page command.
                                this.downloadPageState = DownloadPageState.PROG_DATA;
                                timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                                break;
                            case DownloadPageState.PROG_SET_PAGE_UPPER_64K:
                                {
                                    // Sent when page reaches 256; the page addresses themselves
                                    // carry only 16 bits.
                                    CanMessage msg_switch = new CanMessage(Const.CAN_CMD.CAN_ID_SELECT_MEMORY_PAGE, new byte[]
                                    {
                                        0x02,
                                        0x00,
                                        0x01
                                    });
                                    backendConnector.sendMessage(msg_switch);
                                    ispResponse = null;
                                    this.downloadPageState = DownloadPageState.PROG_CONFIRM_SET_PAGE_UPPER_64K;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                                }
                                break;
                            case DownloadPageState.PROG_CONFIRM_SET_PAGE_UPPER_64K:
                                // The bank switch counts as confirmed on a reply whose first byte
                                // is 0x00 and that has at least two bytes. Without a reply the
                                // step waits until the 3 s deadline passes.
                                if (ispResponse != null && ispResponse.Data.Length > 1 && ispResponse.Data[0] == 0x00)
                                {
                                    this.downloadPageState = DownloadPageState.PROG_START;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                                }
                                else if (System.DateTime.Now > timeToDoNextStep)
                                {
                                    timer.Interval = 100;
                                    state = HardwareState.INIT_ERROR;
                                    processStartupError(InitErrorCode.TimeoutProgData);
                                }
                                break;
                            case HardwareController.DownloadPageState.PROG_SET_PAGE_LOWER_64K:
                                {
                                    // After the last page the lower bank is selected again,
                                    // because Verify starts over at page 0.
                                    CanMessage msg_switch = new CanMessage(Const.CAN_CMD.CAN_ID_SELECT_MEMORY_PAGE, new byte[]
                                    {
                                        0x02,
                                        0x00,
                                        0x00
                                    });
                                    backendConnector.sendMessage(msg_switch);
                                    ispResponse = null;
                                    this.downloadPageState = DownloadPageState.PROG_CONFIRM_SET_PAGE_LOWER_64K;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                                }
                                break;
                            case HardwareController.DownloadPageState.PROG_CONFIRM_SET_PAGE_LOWER_64K:
                                    if (ispResponse != null && ispResponse.Data.Length > 1 && ispResponse.Data[0] == 0x00)
                                    {
                                        // Verification restarts at page 0 with the first page's
                                        // data and clears any earlier cancel request.
                                        state = HardwareState.Verify;
                                        bCancelVerify = false;
                                        page = 0;
                                        this.p = canDownloader.pageBaseAddressToDataHash[canDownloader.PageAddr(page)] as byte[];
                                        frame = 0;
                                    }
                                    else if (System.DateTime.Now > timeToDoNextStep)
                                    {
                                        timer.Interval = 100;
                                        state = HardwareState.INIT_ERROR;
                                        processStartupError(InitErrorCode.TimeoutProgData);
                                    }
                                    break;
                            case DownloadPageState.PROG_DATA:
                                if (ispResponse != null)
                                {
                                    // The first reply after PROG_START, at frame 0, triggers the
                                    // first data frame. Later replies acknowledge a frame, and
                                    // their first byte must be 0x02 while frame+8 is below
                                    // p.Length. For a 256-byte page that check applies up to frame
                                    // 240, so the replies at frames 248 and 256 may start with
                                    // another byte.
                                    if (frame > 0)
                                    {
                                        if (ispResponse.Data.GetLength(0) < 1 ||
                                            (ispResponse.Data[0] != 0x02 && frame + 8 < p.Length))
                                        {
                                            timer.Interval = 100;
                                            state = HardwareState.INIT_ERROR;
                                            processStartupError(InitErrorCode.ProgDataFailed);
                                        }
                                        if (frame >= p.Length)
                                        {
                                            // Once the whole page is sent, page advances. Index
                                            // 256 goes through the upper-bank switch first, and
                                            // going past the last page leads to the lower-bank
                                            // switch.
                                            ++page;
                                            if (page < (uint)(canDownloader.pageBaseAddressToDataHash.Count))
                                            {
                                                if (page == 256)
                                                {
                                                    downloadPageState = DownloadPageState.PROG_SET_PAGE_UPPER_64K;
                                                }
                                                else
                                                {
                                                    downloadPageState = DownloadPageState.PROG_START;
                                                }
                                            }
                                            else
                                            {
                                                downloadPageState = DownloadPageState.PROG_SET_PAGE_LOWER_64K;
                                            }
                                            break;
                                        }
                                    }

                                    // Eight bytes per frame, with each byte pair swapped: data A B
                                    // C D E F G H goes out as B A D C F E H G. p must hold at
                                    // least 8 bytes from frame onwards, or the indexer throws.
                                    CanMessage dataMsg = new CanMessage(Const.CAN_CMD.CAN_ID_PROG_DATA, new byte[]
                                { 
                                    p[frame+1],
                                    p[frame],
                                    p[frame+3],
                                    p[frame+2],
                                    p[frame+5],
                                    p[frame+4],
                                    p[frame+7],
                                    p[frame+6]
                                } );
                                    backendConnector.sendMessage(dataMsg);
                                    ispResponse = null;
                                    timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                                    // frame now points past the bytes just sent, which the next
                                    // reply acknowledges.
                                    frame += 8;
                                }
                                else
                                {
                                    // No reply within 3 seconds ends the download with
                                    // TimeoutProgData and restores the 100 ms tick.
                                    if (System.DateTime.Now > timeToDoNextStep)
                                    {
                                        timer.Interval = 100;
                                        state = HardwareState.INIT_ERROR;
                                        processStartupError(InitErrorCode.TimeoutProgData);
                                    }
                                }
                                break;
                        }
                        break;

                    case HardwareState.Verify_SwitchToUpper64K:
                        {
                            // Verification has reached page 256, so the upper bank is selected
                            // before that page is read.
                            CanMessage msg_switch = new CanMessage(Const.CAN_CMD.CAN_ID_SELECT_MEMORY_PAGE, new byte[]
                            {
                                0x02,
                                0x00,
                                0x01
                            });
                            backendConnector.sendMessage(msg_switch);
                            ispResponse = null;
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                            state = HardwareState.Verify_ConfirmSwitchToUpper64K;
                        }
                        break;

                    case HardwareState.Verify_ConfirmSwitchToUpper64K:
                        // A confirming reply returns to Verify at frame 0 of page 256, whose data
                        // was loaded before the switch.
                        if (ispResponse != null && ispResponse.Data.Length > 1 && ispResponse.Data[0] == 0x00)
                        {
                            state = HardwareState.Verify;
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                        }
                        else if (System.DateTime.Now > timeToDoNextStep)
                        {
                            timer.Interval = 100;
                            state = HardwareState.INIT_ERROR;
                            processStartupError(InitErrorCode.TimeoutVerify);
                        }
                        break;

                    case HardwareState.Verify:

                        // At frame 0 no reply is needed, so the first read of a page goes out at
                        // once. After that, each reply holds the 8 bytes read back for the frame
                        // just below frame.
                        if (ispResponse != null || frame == 0)
                        {
                            if (frame > 0)
                            {
                                bool ok = false;
                                if (ispResponse.Data.GetLength(0) == 8)
                                {
                                    ok = true;
                                    // The expected bytes use the same pair swap as programming, so
                                    // the read-back must equal the frame as it was sent. A reply
                                    // of any length other than 8 fails.
                                    byte[] t = new byte[8]
								    { 
									    p[frame-8+1],
									    p[frame-8],
									    p[frame-8+3],
									    p[frame-8+2],
									    p[frame-8+5],
									    p[frame-8+4],
									    p[frame-8+7],
									    p[frame-8+6]
								    };
                                    for (int i = 0; i < 8; i++)
                                    { if (ispResponse.Data[i] != t[i]) ok = false; }
                                }
                                // A mismatch sets INIT_ERROR and ends this tick. Later ticks take
                                // the INIT_ERROR path, which has no case in this switch.
                                if (!ok)
                                {
                                    timer.Interval = 100;
                                    state = HardwareState.INIT_ERROR;
                                    processStartupError(InitErrorCode.VerifyFalied);
                                    break;
                                }
                                // At the end of a page, the next page is loaded unless all pages
                                // are done or cancelVerify was called. In that case the
                                // application is started with the same START_APPLI frame as after
                                // a reset, and finishDownload is set.
                                if (frame >= p.Length)
                                {
                                    ++page;
                                    if (page < (uint)(canDownloader.pageBaseAddressToDataHash.Count) && !bCancelVerify)
                                    {
                                        this.p = canDownloader.pageBaseAddressToDataHash[canDownloader.PageAddr(page)] as byte[];
                                        frame = 0;
                                        // Page 256 needs the bank switch before its first read;
                                        // the switch state later returns here at frame 0.
                                        if (page == 256)
                                        {
                                            state = HardwareState.Verify_SwitchToUpper64K;
                                        }
                                        break;
                                        
                                    }
                                    else
                                    {
                                        state = HardwareState.ResetPerformed;
                                        backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CAN_ID_START_APPLI, new byte[] { 0x03, 0x01, 0x00, 0x00 }));
                                        ispResponse = null;
                                        timeToDoNextStep = System.DateTime.Now.AddSeconds(5);
                                        finishDownload = true;
                                        timer.Interval = 100;
                                        break;
                                    }
                                }
                            }
                            // Reads 8 bytes at the page address plus frame, again using only the
                            // low 16 bits. For example, page start 0x1200 and frame 16 request
                            // 0x1210 to 0x1217.
                            uint startaddresse = canDownloader.PageAddr(page) + frame;
                            uint endaddresse = startaddresse + 0x07;
                            CanMessage msg = new CanMessage(Const.CAN_CMD.CAN_ID_PROG_DATA_READ, new byte[]
				        {
					        0x00,
					        (byte)((startaddresse >> 8) & 0xff),
					        (byte)(startaddresse & 0xff),
					        (byte)((endaddresse >> 8) & 0xff),
					        (byte)(endaddresse & 0xff),
				        });
                            backendConnector.sendMessage(msg);
                            ispResponse = null;
                            timeToDoNextStep = System.DateTime.Now.AddSeconds(3);
                            frame += 8;
                        }
                        // If a read just went out, the deadline was renewed, so this trips only
                        // after 3 seconds without a reply.
                        if (System.DateTime.Now > timeToDoNextStep)
                        {
                            timer.Interval = 100;
                            state = HardwareState.INIT_ERROR;
                            processStartupError(InitErrorCode.TimeoutVerify);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The board does not answer: it is marked unavailable, so the views show the
        /// no-connection message. The next message received marks it available again.
        /// </summary>
        private void processErrorNoConnection()
        {
            // Logs only on the change from available to unavailable, so repeated calls write a
            // single line.
            if (this.HardwareAvailable)
            {
                TraceMonitor.Write(string.Format("HardwareController: no connection to the board, state={0}", state));
            }
            this.HardwareAvailable = false;
        }

        private void processStartupError(InitErrorCode initErrorCode)
        {
            // The callers set state to INIT_ERROR first, so the log shows that state. ISP mode is
            // also switched off, so later frames are no longer treated as bootloader traffic.
            TraceMonitor.Write(string.Format("HardwareController.processStartupError, initErrorCode={0}, state ={1}",
                                initErrorCode, state));
            this.initError = initErrorCode;
            this.HardwareAvailable = false;
            this.backendConnector.IspMode = false;
        }

        /// <summary>
        /// Processes received Errors
        /// </summary>
        /// <param name="error"></param>
        private void processSystemError(IOBoard.ErrorLog error)
        {
            try
            {
                TraceMonitor.Write(string.Format("", error.ToString()));
                TraceMonitor.Flush();
            }
            catch (Exception) { }
            // Command-refused and normal entries are queued but do not set HardwareErrorOccured.
            // This method only ever sets that flag.
            if (error.Error != Const.Error.ER_CommandRefused && error.Error != Const.Error.ER_NORMAL)
            {
                HardwareErrorOccured = true;
            }
            // Created lazily, because NextError drops the queue once it is empty.
            if (errorQueue == null)
            {
                errorQueue = new Queue<IOBoard.ErrorLog>();
            }
            errorQueue.Enqueue(error);
        }

        /// <summary>
        /// HardwareState
        /// </summary>
        public virtual HardwareState HardwareState
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Is Hardware switched off
        /// </summary>
        public bool HardwareSwitchOff { get; set; }

        /// <summary>
        /// Is Hardware available
        /// </summary>
        public bool HardwareAvailable { get; set; }

        /// <summary>
        /// Is Error
        /// </summary>
        public bool HardwareErrorOccured { get; set; }

        /// <summary>
        /// CountErrors
        /// </summary>
        /// <returns></returns>
        public int CountErrorMessages()
        {
            int val;
            lock (run_Lock)
            {
                // A null queue counts as zero errors.
                val = (errorQueue == null) ? 0 : errorQueue.Count;
            }
            return val;
        }

        /// <summary>
        /// HasError
        /// </summary>
        /// <returns></returns>
        public bool HasError()
        {
            bool bRet;
            lock (run_Lock)
            {
                bRet = errorQueue != null && errorQueue.Count > 0;
            }
            return bRet;
        }

        /// <summary>
        /// NextError
        /// </summary>
        /// <returns></returns>
        public IOBoard.ErrorLog NextError()
        {
            if (!HasError())
            {
                return null;
            }
            IOBoard.ErrorLog error;
            lock (run_Lock)
            {
                // Once the last entry is taken the queue becomes null again, and
                // processSystemError creates a new one on the next error.
                error = errorQueue.Dequeue();
                if (errorQueue.Count < 1)
                {
                    errorQueue = null;
                }
            }
            return error;
        }

        /// <summary>
        /// CountAvailableMessages
        /// </summary>
        /// <returns></returns>
        public int CountAvailableMessages()
        {
            int val;
            lock (run_Lock)
            {
                val = (messageQueue == null) ? 0 : messageQueue.Count;
            }
            return val;
        }

        /// <summary>
        /// HasAvailableMessages
        /// </summary>
        /// <returns></returns>
        public bool HasAvailableMessages()
        {
            bool bRet;
            lock (run_Lock)
            {
                bRet =  messageQueue != null && messageQueue.Count > 0;
            }
            return bRet;
        }

        /// <summary>
        /// NextMessage
        /// </summary>
        /// <returns></returns>
        public IOBoard.Signal NextMessage()
        {
            if (!HasAvailableMessages())
            {
                return null;
            }
            IOBoard.Signal signal;
            lock (run_Lock)
            {
                // Returns the oldest queued signal, or null when the queue is empty.
                signal = messageQueue.Dequeue();
            }
            return signal;
        }

        /// <summary>
        /// Flags
        /// </summary>
        public int Flags 
        {
            get
            {
                int val;
                lock (run_Lock)
                {
                    // Access goes through run_Lock, the lock that the CAN handler and action()
                    // hold when they touch the flags.
                    val = this.flags;
                }
                return val;
            }
            set
            {
                lock (run_Lock)
                {
                    this.flags = value;
                }
            }
        }

        /// <summary>
        /// State
        /// </summary>
        public IOBoard.State State { get { return lastSIState; } }
        /// <summary>
        /// These cached signals are null until the first matching message arrives.
        /// </summary>
        public virtual IOBoard.BoardInfo BoardInfo { get { return lastSIBoardInfo; } }
        public IOBoard.SafetyCircit SafetyCircit { get { return lastSISafetyCircit; } }
        public IOBoard.HVInfo HVInfo { get { return lastSIHVInfo; } }
        /// <summary>
        /// Throws while no SI_HVINFO has arrived, because lastSIHVInfo is still null then.
        /// </summary>
        public string RawHVData { get { return lastSIHVInfo.RawDataString; } }
        public virtual IOBoard.LVInfo LVInfo { get { return lastSILVInfo; } }

        /// <summary>
        /// enable HV
        /// </summary>
        public void EnableHV()
        {
            // Sends the request and returns. Any change shows up later in the status signals the
            // board sends back.
            backendConnector.sendMessage(MessageUtil.CreateEnableHVMessage());
        }
        /// <summary>
        /// HVOff
        /// </summary>
        public virtual void HVOff()
        {
            backendConnector.sendMessage(new CanMessage(Const.CAN_CMD.CM_HvOff));
        }

        public void requestFirmwareUpdate()
        {
            // Clearing finishDownload makes the SELFTEST_DONE step look for new firmware after the
            // reset, rather than disabling the bootloader.
            this.finishDownload = false;
            this.backendConnector.sendMessage(MessageUtil.CreateResetMessage(false));
            this.state = HardwareState.ResetPerformed;
            this.timeToDoNextStep = System.DateTime.Now.AddSeconds(4);
        }

        // only for a spontaneous change of Title/CircuitNo
        public void requestSetSettings()
        {
            // Takes the same reset path, but finishDownload keeps its value. The reconnect ends by
            // sending the settings again, unless it starts a firmware update instead.
            this.backendConnector.sendMessage(MessageUtil.CreateResetMessage(false));
            this.state = HardwareState.ResetPerformed;
            this.timeToDoNextStep = System.DateTime.Now.AddSeconds(4);
        }

        /// <summary>
        /// SC_RESERVE4 marks that no abort reason has been recorded; updateMeasurementAbortReason
        /// only writes while this marker is present.
        /// </summary>
        private Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;

        public void resetMeasurementAborted()
        {
            this.measurmentAbortedBy = Const.Security.SC_RESERVE4;
        }

        public Const.Security MeasurmentAbortedBy
        {
            get
            {
                return this.measurmentAbortedBy;
            }
        }

        public bool isHVON() {
            // False while no state has arrived yet.
            return this.State != null && this.State.HVState == Const.HVState.ST_HVON;
        }

    }
}
