using System;
using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Stands in for the device hardware. It answers queued CAN commands with status messages and
    /// produces keep-alive voltage values from a scenario list.
    /// </summary>
    public class HardwareBackendSimulator : HardwareInterface 
    {
        private static readonly object m_Lock = new object();
        private static HardwareBackendSimulator m_Instance = null;

        public event EventHandler<CanMessageSendEventArgs> newCanMessageSend;
        public event EventHandler<CanMessageSendEventArgs> newCanMessageReceived;


        public static HardwareBackendSimulator getInstance()
        {
            // Support multithreaded applications through
            // 'Double checked locking' pattern which (once
            // the instance exists) avoids locking each
            // time the method is invoked
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new HardwareBackendSimulator();
                    }
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// The values are inverted here, with OFF equal to 1 and ON equal to 0.
        /// </summary>
        private enum ChargingSwitch
        {
            OFF = 1,
            ON = 0
        }

        private Queue<CanMessage> receivedMessages = new Queue<CanMessage>();
        
        private Random random = new Random();
        private bool hardwareAvailable = true;

        public HardwareBackendSimulator()
        {
            

        }

        /// <summary>
        /// Blocks forever, so it has to run on its own thread. Any exception drops the rest of that
        /// batch of processing, and the loop polls every 100 ms.
        /// </summary>
        public void run()
        {
            while (true)
            {
                try
                {
                    // The queue is filled by receiveMessage from the caller's thread and drained
                    // here, both under its lock: unlocked, a command could be lost.
                    while (receivedMessages.Count > 0)
                    {
                        executeMessage();
                    }
                    step();
                }catch(Exception){
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        private void executeMessage()
        {
            CanMessage message;
            lock (receivedMessages)
            {
                message = receivedMessages.Dequeue();
            }
            byte[] payload = message.Data ?? new byte[8];
            // Byte 0 is the host's command id; the unit echoes it in byte 2 of its reports.
            lastCommandId = payload.Length > 0 ? payload[0] : (byte)0;
            byte arg = payload.Length > 1 ? payload[1] : (byte)0;
            switch (message.Cmd)
            {

                case (int)Const.CAN_CMD.CM_REQUEST_STATE:
                    // The first state request after ST_NOTHING reports that the self-test is done
                    // and moves to that state. Later requests report the current state.
                    if (currentHVState == Const.HVState.ST_NOTHING)
                    {
                        sendSelftestDone();
                    }
                    else
                    {
                        sendState();

                    }
                    break;

                case (int)Const.CAN_CMD.CM_HVOff:
                    {
                        switchHVOff();
                        break;
                    }

                // The unit identifies itself to the host that acquires it.
                case (int)Const.CAN_CMD.CM_Aquire:
                    sendBoardInfo();
                    break;

                // A reset restarts the unit; the next state request reports the self-test.
                case (int)Const.CAN_CMD.CM_Boot:
                    currentHVState = Const.HVState.ST_NOTHING;
                    resetUnit();
                    break;

                // With the settings the unit leaves its start-up and reports HV off.
                case (int)Const.CAN_CMD.CM_SetSettings:
                    initSwitches(payload);
                    sendHVOFF();
                    break;

                case (int)Const.CAN_CMD.CM_SET_BAUDRATE:
                    flags = arg != 0 ? flags | Const.STATE_CAN_FULLSPEED : flags & ~Const.STATE_CAN_FULLSPEED;
                    sendState();
                    break;

                case (int)Const.CAN_CMD.CM_SwitchToARM:
                    cmdMove(message.Cmd, Const.Action.AC_SwitchingToARM, Const.STATE_ARM_POS | Const.STATE_DIRECT_POS, Const.STATE_ARM_POS);
                    break;

                case (int)Const.CAN_CMD.CM_SwitchToDirect:
                    cmdMove(message.Cmd, Const.Action.AC_SwitchingToDirect, Const.STATE_ARM_POS | Const.STATE_DIRECT_POS, Const.STATE_DIRECT_POS);
                    break;

                case (int)Const.CAN_CMD.CM_SwitchToParallel:
                    cmdMove(message.Cmd, Const.Action.AC_SwitchingToPar, Const.STATE_PAR_POS | Const.STATE_SER_POS | Const.STATE_CAPBYPASS_POS, Const.STATE_PAR_POS);
                    break;

                case (int)Const.CAN_CMD.CM_SwitchToSerial:
                    cmdMove(message.Cmd, Const.Action.AC_SwitchingToSerial, Const.STATE_PAR_POS | Const.STATE_SER_POS | Const.STATE_CAPBYPASS_POS, Const.STATE_SER_POS);
                    break;

                case (int)Const.CAN_CMD.CM_SwitchToCapBypass:
                    cmdMove(message.Cmd, Const.Action.AC_SwitchingToNoCap, Const.STATE_PAR_POS | Const.STATE_SER_POS | Const.STATE_NOCAP_POS, Const.STATE_NOCAP_POS | Const.STATE_CAPBYPASS_POS);
                    break;

                case (int)Const.CAN_CMD.CM_HpdMode:
                    cmdHpdMode(message.Cmd, arg != 0);
                    break;

                case (int)Const.CAN_CMD.CM_EnableHv:
                    cmdEnableHV(message.Cmd, arg != 0);
                    break;

                // The measuring modes: taken while HV is on, they open the strikers and wait for
                // the nominal value.
                case (int)Const.CAN_CMD.CM_ARM:
                case (int)Const.CAN_CMD.CM_Hipot:
                case (int)Const.CAN_CMD.CM_Pinpointing:
                case (int)Const.CAN_CMD.CM_Burn:
                case (int)Const.CAN_CMD.CM_SurgePulse:
                    cmdMode(message.Cmd);
                    break;

                case (int)Const.CAN_CMD.CM_Nominal:
                    cmdNominal(message.Cmd, payload.Length > 7 ? payload[7] : (byte)0);
                    break;

                case (int)Const.CAN_CMD.CM_ReleaseShoot:
                    cmdReleaseShoot(message.Cmd);
                    break;

                case (int)Const.CAN_CMD.CM_TDR:
                    cmdTDR(message.Cmd);
                    break;

                case (int)Const.CAN_CMD.CM_Capture:
                case (int)Const.CAN_CMD.CM_MSCapture:
                    cmdCapture(message.Cmd, payload);
                    break;

                // Drops a capture order still waiting for its trigger; nothing is reported.
                case (int)Const.CAN_CMD.CM_CaptureAbort:
                case (int)Const.CAN_CMD.CM_MSCaptureAbort:
                    captureOrder = null;
                    break;
            }
        }

        public void setScenario(List<double> values)
        {
            this.scenario = values;
        }

        public void turnHVSwitchOn()
        {
            countKA = 0;
            hvEnabled = true;
            sendKeepAlive();
        }

        public void turnHVSwitchOff() { hvEnabled = false;  }

        public void setHardwareAvailable(bool value) { hardwareAvailable = value; }

        public event EventHandler<KeepAlive> keepAliveEvent;

        #region Private

        private void sendKeepAlive() {            
            if(keepAliveEvent != null) {
                KeepAlive ka = new KeepAlive();
                // Replays scenario values one per keep-alive and then repeats the last value. An
                // empty scenario list throws here.
                ka.ActualVoltage = scenario == null ? actualVoltage : scenario.Count > countKA ? scenario[countKA++] : scenario[scenario.Count - 1];
                ka.ReferenceVoltage =  referenceVoltage;
                ka.HVEnabled =  hvEnabled;
                keepAliveEvent.Invoke(this, ka);
            }
        }

        private void sendBoardInfo()
        {
            int Command = (int)Const.Signal.SI_BOARDINFO;
            // Board info frames are 8 bytes long; all zero reads as firmware 0.0 on an H1.x board.
            byte[] data = new byte[8];
            CanMessage message = new CanMessage(Command, data);
            sendMessage(message);
        }

        /// <summary>
        /// The state change happens even when hardwareAvailable is false and no message is sent.
        /// </summary>
        private void sendSelftestDone() 
        {
            currentHVState = Const.HVState.ST_SELFTEST_DONE;
            int cmd = (int)Const.CAN_CMD.CM_Status;
            byte[] data = createStateData();
            sendMessage(new CanMessage(cmd, data));
        }

        private void sendHVOFF()
        {
            currentHVState = Const.HVState.ST_HVOFF;
            leaveHV();
            int cmd = (int)Const.CAN_CMD.CM_Status;
            byte[] data = createStateData();
            sendMessage(new CanMessage(cmd, data));
        }

        private void sendState()
        {
            int cmd = (int)Const.CAN_CMD.CM_Status;
            byte[] data = createStateData();
            sendMessage(new CanMessage(cmd, data));
        }

        /// <summary>
        /// The received event fires before the message is queued, and every message is accepted.
        /// The value 0 means no error.
        /// </summary>
        public int receiveMessage(CanMessage message)
        {
            if (newCanMessageReceived != null)
            {
                newCanMessageReceived(this, new CanMessageSendEventArgs(message));
            }
            lock (receivedMessages)
            {
                receivedMessages.Enqueue(message);
            }
            return 0; // ok: no error...
        }

        private double actualVoltage = 0;
        private double referenceVoltage = 0;
        private bool hvEnabled = false;

        private int countKA = 0;
        private List<double> scenario = null;

        private Const.HVState currentHVState = Const.HVState.ST_HVOFF;
        
        /// <summary>
        /// send given message if hardware available
        /// </summary>
        /// <param name="message">CanMessage to send</param>
        private void sendMessage(CanMessage message)
        {
            // Simulates unplugged hardware. Outgoing messages are silently dropped while the
            // internal state still changes.
            if (!this.hardwareAvailable)
            {
                return; // do nothing...
            }
            if (this.newCanMessageSend != null)
            {
                this.newCanMessageSend(this, new CanMessageSendEventArgs(message));
            }
        }

        private long enableHVTimeStamp;

        public void enableHV()
        {
            this.enableHVTimeStamp = DateTime.Now.Ticks;
        }

        public void hvStrikerOn()
        {
        }

        public void hvStrikerOff()
        {
        }

        public void setReferenceValue(double value)
        {
            this.referenceVoltage = value;
        }

        #endregion

        #region Simulated unit

        // Durations of the unit's own sequences in milliseconds (the tray firmware counts passes
        // of its main loop for them).
        private const int MOVE_MS = 1600;
        private const int HVPS_RANGE_MS = 1000;
        private const int HV_START_MS = 300;
        private const int DISCHARGE_MS = 500;
        private const int LONG_DISCHARGE_MS = 2400;
        private const int RELEASE_SHOOT_MS = 100;
        private const int HV_REPORT_MS = 200;

        /// <summary>
        /// Nobody stands at the panel of the simulated unit: its operator presses HV ON this long
        /// after HV was enabled, unless turnHVSwitchOn did it first.
        /// </summary>
        private const int HV_ON_PRESS_MS = 1000;

        /// <summary>
        /// HV converter counts (1.44375 mV each): the reference of the running HV supply, and how
        /// far the charge rises per pass of run(). The nominal value is the wiper of the HV
        /// supply's potentiometer (0..127); the charge target is URef * wiper / 127.
        /// </summary>
        private const int UREF_COUNTS = 3500;
        private const int CHARGE_STEP_COUNTS = 100;
        private const int WIPER_MAX = 127;

        private const int STRIKERS_OPEN = Const.STATE_HVSTRIKER_OPEN | Const.STATE_DISCHARGE_OPEN;

        /// <summary>
        /// Capture flag (byte 7 of CM_Capture): the capture waits for the shot.
        /// </summary>
        private const int TDR_TRIGGER = 4;

        /// <summary>
        /// Capture flag (byte 7 of CM_Capture): the capture waits for the surge current of the
        /// shot (ICE) and records that current instead of a TDR trace.
        /// </summary>
        private const int TDR_SIG_TRIGGER = 16;

        /// <summary>
        /// Identifier of a TDR frame: this bit plus the frame's index within the trace.
        /// </summary>
        private const int TDR_FRAME_ID = 1024;

        /// <summary>
        /// Capture flags of CM_MSCapture (byte 3): ARM and ICE wait for the shot as TDR_TRIGGER
        /// and TDR_SIG_TRIGGER do; the burn ARM captures are taken at once, while the burning arc
        /// stands at the fault.
        /// </summary>
        private const int MS_ARM = (int)Capture.MultishotFlagBuilder.FunctionFlags.ARM;
        private const int MS_ICE = (int)Capture.MultishotFlagBuilder.FunctionFlags.ICE;
        private const int MS_BURN_ARM = (int)Capture.MultishotFlagBuilder.FunctionFlags.BurnARM | (int)Capture.MultishotFlagBuilder.FunctionFlags.BurnARMLive;

        /// <summary>
        /// Range index 0 of CM_MSCapture; each index up doubles the trace time (RangeIndexAdapter).
        /// </summary>
        private const double MS_SHORTEST_TRACE_USEC = 1.28;

        /// <summary>
        /// The multishot board's capture memory in samples: at the arc it fills it with one TDR
        /// shot after the other. The start frame counts the samples of a trace in 16 bits, so an
        /// ICE record (IceMultishotRange) is sent as one trace of its first
        /// MS_LONGEST_TRACE_SAMPLES, the longest trace of MultishotRange.
        /// </summary>
        private const int MS_MEMORY_SAMPLES = 65536;
        private const int MS_LONGEST_TRACE_SAMPLES = 8192;

        /// <summary>
        /// A multishot trace begins this many samples before the launch pulse (or the surge
        /// current): the program takes its first samples as the zero line
        /// (MultishotDisplayTraceOffsetCalculator).
        /// </summary>
        private const int MS_PULSE_LEAD = 8;

        /// <summary>
        /// The simulated cable: its end reflects the launch pulse this many samples (10 ns each)
        /// after the start.
        /// </summary>
        private const int CABLE_END_SAMPLE = 600;

        /// <summary>
        /// The simulated cable's fault: it flashes over at every shot, and the arc, a short
        /// circuit, reflects the pulse inverted this many samples after the start. A trace taken
        /// at the shot shows the arc instead of the open end behind it.
        /// </summary>
        private const int FAULT_SAMPLE = 350;

        private Const.Action currentAction = Const.Action.AC_NONE;
        private int flags = 0;
        private byte lastCommandId = 0;
        private bool settingsReceived = false;

        // a timed action (switch move, HVPS range, shot, discharge): when it ends, and the state
        // flags it sets then
        private long actionEnd = 0;
        private int actionSetFlags = 0;

        private long hvStartEnd;
        private long lastHVReport;
        private bool longDischarge;
        private int nominalValue;
        private double chargeCounts;

        // the capture order (payload of CM_Capture or CM_MSCapture) not yet answered
        private byte[] captureOrder;
        private bool captureMultishot;

        /// <summary>
        /// Bytes 0..2 of every state, error and safety report: HV state, action, id of the last
        /// command.
        /// </summary>
        private byte[] createSnapshot()
        {
            byte[] data = new byte[8];
            data[0] = (byte)currentHVState;
            data[1] = (byte)currentAction;
            data[2] = lastCommandId;
            return data;
        }

        /// <summary>
        /// The state report: the snapshot and the state flags in bytes 3..5, low byte first.
        /// </summary>
        private byte[] createStateData()
        {
            byte[] data = createSnapshot();
            data[3] = (byte)flags;
            data[4] = (byte)(flags >> 8);
            data[5] = (byte)(flags >> 16);
            return data;
        }

        private void setState(Const.HVState hvState, Const.Action action)
        {
            currentHVState = hvState;
            currentAction = action;
            actionEnd = 0;
            sendState();
        }

        /// <summary>
        /// Starts a timed action and reports it; clearFlags go at once, setFlags when it ends.
        /// </summary>
        private void beginAction(Const.HVState hvState, Const.Action action, int clearFlags, int setFlags, int durationMs)
        {
            flags &= ~clearFlags;
            actionSetFlags = setFlags;
            currentHVState = hvState;
            currentAction = action;
            actionEnd = DateTime.Now.AddMilliseconds(durationMs).Ticks;
            sendState();
        }

        /// <summary>
        /// True while a switch motor or the HVPS range change runs; the HV sequence waits for it.
        /// </summary>
        private bool actionBusy()
        {
            switch (currentAction)
            {
                case Const.Action.AC_SwitchingToARM:
                case Const.Action.AC_SwitchingToDirect:
                case Const.Action.AC_SwitchingToPar:
                case Const.Action.AC_SwitchingToSerial:
                case Const.Action.AC_SwitchingToGround:
                case Const.Action.AC_SwitchingToNoCap:
                case Const.Action.AC_SwitchingHVPS:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A command the unit does not take in its state is answered with an error log entry:
        /// command refused, bytes 4 and 5 the command.
        /// </summary>
        private void sendCommandRefused(int cmd)
        {
            byte[] data = createSnapshot();
            data[3] = (byte)Const.Error.ER_CommandRefused;
            data[4] = (byte)cmd;
            data[5] = (byte)(cmd >> 8);
            sendMessage(new CanMessage((int)Const.Signal.SI_ERRORLOG, data));
        }

        private void sendSafetyCircuit(Const.Security cause)
        {
            byte[] data = createSnapshot();
            data[3] = (byte)cause;
            sendMessage(new CanMessage((int)Const.Signal.SI_SAFETY_CIRCUIT, data));
        }

        /// <summary>
        /// After a reset the switch positions are unknown until the next settings.
        /// </summary>
        private void resetUnit()
        {
            currentAction = Const.Action.AC_NONE;
            actionEnd = 0;
            flags = 0;
            settingsReceived = false;
            leaveHV();
        }

        /// <summary>
        /// HV is off: strikers closed, no charge, no HV ON latch, no capture order; a running
        /// switch move goes on.
        /// </summary>
        private void leaveHV()
        {
            flags &= ~STRIKERS_OPEN;
            hvEnabled = false;
            nominalValue = 0;
            chargeCounts = 0;
            actualVoltage = 0;
            captureOrder = null;
            if (!actionBusy())
            {
                currentAction = Const.Action.AC_NONE;
                actionEnd = 0;
            }
        }

        /// <summary>
        /// The first settings after a reset start the switch initialisation as the unit does it:
        /// the HVPS reports full range, a unit with a mode switch (all but the TDR-only types 4
        /// and 5) moves it to ARM, and a dual stage unit (option bit 4) ends with the capacitor
        /// parallel. The HV off report that follows shows the move.
        /// </summary>
        private void initSwitches(byte[] settings)
        {
            if (settingsReceived)
            {
                return;
            }
            settingsReceived = true;
            flags |= Const.STATE_HVPS_FR;
            int unitType = settings.Length > 1 ? settings[1] : 0;
            bool dualStage = settings.Length > 3 && (settings[3] & 4) != 0;
            int capFlags = dualStage ? Const.STATE_PAR_POS : 0;
            if (unitType != (int)Const.UnitType.UN_NONE && unitType != (int)Const.UnitType.UN_TDR3050 && unitType != (int)Const.UnitType.UN_TDR3060)
            {
                flags &= ~(Const.STATE_ARM_POS | Const.STATE_DIRECT_POS);
                actionSetFlags = Const.STATE_ARM_POS | capFlags;
                currentAction = Const.Action.AC_SwitchingToARM;
                actionEnd = DateTime.Now.AddMilliseconds(MOVE_MS).Ticks;
            }
            else
            {
                flags |= capFlags;
            }
        }

        /// <summary>
        /// A switch motor move: refused while the capacitor may be charged or another action
        /// runs.
        /// </summary>
        private void cmdMove(int cmd, Const.Action move, int clearFlags, int setFlags)
        {
            switch (currentHVState)
            {
                case Const.HVState.ST_SELFTEST_DONE:
                case Const.HVState.ST_HVOFF:
                case Const.HVState.ST_HVENABLED:
                case Const.HVState.ST_HVREADY:
                case Const.HVState.ST_HVON_DISCHARGED:
                case Const.HVState.ST_HVOFF_TDR:
                    break;
                default:
                    sendCommandRefused(cmd);
                    return;
            }
            // the charging screens also switch while the unit waits for the nominal value
            if (currentAction != Const.Action.AC_NONE && currentAction != Const.Action.AC_WaitingForNominal)
            {
                sendCommandRefused(cmd);
                return;
            }
            beginAction(currentHVState, move, clearFlags, setFlags, MOVE_MS);
        }

        /// <summary>
        /// The HVPS range (byte 1: 1 the lower range); only while the capacitor is not charged.
        /// </summary>
        private void cmdHpdMode(int cmd, bool lowerRange)
        {
            bool allowed = currentHVState == Const.HVState.ST_HVOFF || currentHVState == Const.HVState.ST_HVENABLED
                || currentHVState == Const.HVState.ST_HVREADY || currentHVState == Const.HVState.ST_HVON_DISCHARGED;
            if (!allowed || (currentAction != Const.Action.AC_NONE && currentAction != Const.Action.AC_WaitingForNominal))
            {
                sendCommandRefused(cmd);
                return;
            }
            beginAction(currentHVState, Const.Action.AC_SwitchingHVPS, Const.MASK_HVPS_RANGE,
                lowerRange ? Const.STATE_HVPS_LR : Const.STATE_HVPS_FR, HVPS_RANGE_MS);
        }

        /// <summary>
        /// From HV off the HV supply starts (byte 1 = 1 asks for the long discharge later) and the
        /// safety circuit is reported; the unit is ready after HV_START_MS and then waits for HV
        /// ON. While HV is on, it leaves the measuring mode and discharges back to HV on
        /// (discharged).
        /// </summary>
        private void cmdEnableHV(int cmd, bool longDischargeRequested)
        {
            switch (currentHVState)
            {
                case Const.HVState.ST_HVOFF:
                    longDischarge = longDischargeRequested;
                    flags &= ~Const.STATE_HVPS_UREF_FAILED;
                    enableHV();
                    hvStartEnd = DateTime.Now.AddMilliseconds(HV_START_MS).Ticks;
                    chargeCounts = 0;
                    if (actionBusy())
                    {
                        currentHVState = Const.HVState.ST_HVENABLED;
                        sendState();
                    }
                    else
                    {
                        setState(Const.HVState.ST_HVENABLED, Const.Action.AC_NONE);
                    }
                    // what the operator has to do before HV ON: nothing, the circuit is closed
                    sendSafetyCircuit(Const.Security.SC_NONE);
                    break;
                case Const.HVState.ST_HVENABLED:
                case Const.HVState.ST_HVREADY:
                case Const.HVState.ST_HVON_DISCHARGED:
                    sendState();
                    break;
                case Const.HVState.ST_HVON:
                    longDischarge = false;
                    startDischarge(Const.HVState.ST_HVON_DISCHARGING, DISCHARGE_MS);
                    break;
                default:
                    sendCommandRefused(cmd);
                    break;
            }
        }

        /// <summary>
        /// The capacitor discharges: through the HV striker when it is open, else through the
        /// cable. The discharge striker closes at once, so the charge is gone.
        /// </summary>
        private void startDischarge(Const.HVState dischargeState, int durationMs)
        {
            Const.Action action = (flags & Const.STATE_HVSTRIKER_OPEN) != 0 ? Const.Action.AC_DischargingCap : Const.Action.AC_DischargingCable;
            nominalValue = 0;
            chargeCounts = 0;
            captureOrder = null;
            beginAction(dischargeState, action, Const.STATE_DISCHARGE_OPEN, 0, durationMs);
        }

        /// <summary>
        /// CM_HvOff: HV on is discharged first; every other state goes to HV off at once (TDR
        /// mode included). HV off already is reported again.
        /// </summary>
        private void switchHVOff()
        {
            switch (currentHVState)
            {
                case Const.HVState.ST_HVON:
                    startDischarge(Const.HVState.ST_DISCHARGING, longDischarge ? LONG_DISCHARGE_MS : DISCHARGE_MS);
                    break;
                case Const.HVState.ST_HVON_DISCHARGING:
                    // a discharge towards HV on goes on towards HV off
                    currentHVState = Const.HVState.ST_DISCHARGING;
                    sendState();
                    break;
                case Const.HVState.ST_DISCHARGING:
                    sendState();
                    break;
                default:
                    sendHVOFF();
                    break;
            }
        }

        /// <summary>
        /// A measuring mode (CM_ARM, CM_Hipot, CM_Pinpointing, CM_Burn, CM_SurgePulse), taken
        /// while HV is on: from HV on (discharged) the strikers open and the unit waits for the
        /// nominal value, still discharged (the charging screens wait for exactly that); from HV
        /// on, charged, the capacitor is discharged first, which ends the mode (the screens send
        /// it again afterwards).
        /// </summary>
        private void cmdMode(int cmd)
        {
            if (actionBusy())
            {
                sendCommandRefused(cmd);
                return;
            }
            switch (currentHVState)
            {
                case Const.HVState.ST_HVON_DISCHARGED:
                    nominalValue = 0;
                    flags |= STRIKERS_OPEN;
                    setState(Const.HVState.ST_HVON_DISCHARGED, Const.Action.AC_WaitingForNominal);
                    break;
                case Const.HVState.ST_HVON:
                    startDischarge(Const.HVState.ST_HVON_DISCHARGING, DISCHARGE_MS);
                    break;
                default:
                    sendCommandRefused(cmd);
                    break;
            }
        }

        /// <summary>
        /// The nominal value (byte 7, the wiper 0..127) the capacitor charges to, once a measuring
        /// mode has opened the strikers: charging makes it HV on; 0 stops charging.
        /// </summary>
        private void cmdNominal(int cmd, byte value)
        {
            bool modeTaken = currentHVState == Const.HVState.ST_HVON
                || (currentHVState == Const.HVState.ST_HVON_DISCHARGED && (flags & Const.STATE_HVSTRIKER_OPEN) != 0);
            if (!modeTaken)
            {
                sendCommandRefused(cmd);
                return;
            }
            nominalValue = Math.Min((int)value, WIPER_MAX);
            setReferenceValue(unitVoltage() * nominalValue / WIPER_MAX);
            if (nominalValue == 0)
            {
                setState(currentHVState, Const.Action.AC_WaitingForNominal);
            }
            else
            {
                setState(Const.HVState.ST_HVON, Const.Action.AC_ChargingUp);
            }
        }

        /// <summary>
        /// The shot: the HV striker closes for RELEASE_SHOOT_MS and the charge goes into the
        /// cable; a capture waiting for its trigger is taken now. Afterwards the unit charges
        /// again to the nominal value.
        /// </summary>
        private void cmdReleaseShoot(int cmd)
        {
            if (currentHVState != Const.HVState.ST_HVON || (flags & Const.STATE_HVSTRIKER_OPEN) == 0)
            {
                sendCommandRefused(cmd);
                return;
            }
            chargeCounts = 0;
            beginAction(Const.HVState.ST_HVON, Const.Action.AC_ReleaseShoot, Const.STATE_HVSTRIKER_OPEN, Const.STATE_HVSTRIKER_OPEN, RELEASE_SHOOT_MS);
        }

        /// <summary>
        /// TDR mode from HV off: the strikers open, the TDR unit takes capture orders.
        /// </summary>
        private void cmdTDR(int cmd)
        {
            if (currentHVState == Const.HVState.ST_HVOFF_TDR)
            {
                sendState();
                return;
            }
            if (currentHVState != Const.HVState.ST_HVOFF)
            {
                sendCommandRefused(cmd);
                return;
            }
            flags |= STRIKERS_OPEN;
            currentHVState = Const.HVState.ST_HVOFF_TDR;
            sendState();
        }

        /// <summary>
        /// A capture order (layout of Util.tdr, or of MultishotCaptureBuilder for CM_MSCapture);
        /// taken in TDR mode, while HV is on and, for the TDR board calibrations, in HV off;
        /// answered on the next pass of run() or, with the trigger flag, at the shot.
        /// </summary>
        private void cmdCapture(int cmd, byte[] payload)
        {
            switch (currentHVState)
            {
                case Const.HVState.ST_HVOFF:
                case Const.HVState.ST_HVOFF_TDR:
                case Const.HVState.ST_HVREADY:
                case Const.HVState.ST_HVON_DISCHARGED:
                case Const.HVState.ST_HVON:
                    break;
                default:
                    sendCommandRefused(cmd);
                    return;
            }
            captureOrder = new byte[8];
            Array.Copy(payload, captureOrder, Math.Min(payload.Length, captureOrder.Length));
            captureMultishot = cmd == (int)Const.CAN_CMD.CM_MSCapture;
        }

        /// <summary>
        /// One pass of the unit after the received commands: a timed action ends, the HV sequence
        /// goes on, a capture order is answered, HV readings are reported.
        /// </summary>
        private void step()
        {
            long now = DateTime.Now.Ticks;
            if (actionEnd != 0 && now >= actionEnd)
            {
                finishAction();
            }
            if (!actionBusy())
            {
                stepHV(now);
            }
            stepCapture();
            stepHVReports(now);
        }

        private void finishAction()
        {
            flags |= actionSetFlags;
            actionSetFlags = 0;
            actionEnd = 0;
            switch (currentAction)
            {
                case Const.Action.AC_DischargingCable:
                case Const.Action.AC_DischargingCap:
                    flags &= ~STRIKERS_OPEN;
                    if (currentHVState == Const.HVState.ST_HVON_DISCHARGING)
                    {
                        setState(Const.HVState.ST_HVON_DISCHARGED, Const.Action.AC_NONE);
                    }
                    else
                    {
                        currentAction = Const.Action.AC_NONE;
                        sendHVOFF();
                    }
                    break;
                case Const.Action.AC_ReleaseShoot:
                    setState(Const.HVState.ST_HVON, nominalValue != 0 ? Const.Action.AC_ChargingUp : Const.Action.AC_WaitingForNominal);
                    break;
                default:
                    // a switch move or the HVPS range change is done
                    setState(currentHVState, Const.Action.AC_NONE);
                    break;
            }
        }

        /// <summary>
        /// The HV sequence: the supply starts and precharges, HV ON is pressed (HV on, discharged, with the
        /// safety circuit report the unit sends then), the HV ON latch released switches HV off,
        /// and the capacitor charges to the nominal value.
        /// </summary>
        private void stepHV(long now)
        {
            switch (currentHVState)
            {
                case Const.HVState.ST_HVENABLED:
                    if (now >= hvStartEnd)
                    {
                        setState(Const.HVState.ST_HVREADY, Const.Action.AC_NONE);
                    }
                    else if (currentAction == Const.Action.AC_NONE && now >= hvStartEnd - HV_START_MS / 2 * TimeSpan.TicksPerMillisecond)
                    {
                        // the second half of the start: the supply precharges
                        setState(Const.HVState.ST_HVENABLED, Const.Action.AC_ChargingUp);
                    }
                    break;
                case Const.HVState.ST_HVREADY:
                    if (hvEnabled || now - enableHVTimeStamp >= HV_ON_PRESS_MS * TimeSpan.TicksPerMillisecond)
                    {
                        hvEnabled = true;
                        setState(Const.HVState.ST_HVON_DISCHARGED, Const.Action.AC_NONE);
                        sendSafetyCircuit(Const.Security.SC_HVON);
                    }
                    break;
                case Const.HVState.ST_HVON_DISCHARGED:
                case Const.HVState.ST_HVON:
                    if (!hvEnabled)
                    {
                        sendSafetyCircuit(Const.Security.SC_HVON);
                        switchHVOff();
                    }
                    else if (currentAction == Const.Action.AC_ChargingUp)
                    {
                        double target = (double)UREF_COUNTS * nominalValue / WIPER_MAX;
                        if (chargeCounts < target)
                        {
                            chargeCounts = Math.Min(target, chargeCounts + CHARGE_STEP_COUNTS);
                        }
                        if (chargeCounts + 12 >= target)
                        {
                            setState(Const.HVState.ST_HVON, Const.Action.AC_WaitingForNominal);
                        }
                    }
                    break;
            }
        }

        private void stepCapture()
        {
            if (captureOrder == null)
            {
                return;
            }
            byte[] order = captureOrder;
            bool atShot = captureMultishot ? (order[3] & (MS_ARM | MS_ICE)) != 0 : (order[7] & (TDR_TRIGGER | TDR_SIG_TRIGGER)) != 0;
            if (atShot)
            {
                // the shot is the trigger
                if (currentAction != Const.Action.AC_ReleaseShoot)
                {
                    return;
                }
                byte[] triggered = new byte[8];
                triggered[0] = lastCommandId;
                sendMessage(new CanMessage((int)Const.Signal.SI_TDRTRIGGERED, triggered));
            }
            captureOrder = null;
            if (captureMultishot)
            {
                sendMultishotTraces(order);
            }
            else
            {
                sendTdrTrace(order);
            }
        }

        /// <summary>
        /// The captured trace: the TDR start (byte 0: 0 for a whole trace, bytes 1..7 the order's
        /// parameters) and the frames 0..frames-1 with identifier TDR_FRAME_ID + index, 8 samples
        /// each; sample n is trace sample start + n * step. A capture taken at the shot shows the
        /// arc (TDR_TRIGGER) or the surge current (TDR_SIG_TRIGGER). The simulated cable does not
        /// change otherwise, so a live capture has nothing to send again.
        /// </summary>
        private void sendTdrTrace(byte[] order)
        {
            int gain = order[1];
            int pulseWidth = order[2] & 0x0F;
            int start = (order[3] << 8) | order[4];
            int stepWidth = Math.Max(1, (int)order[5]);
            int frames = order[6] + 1;
            bool atShot = (order[7] & TDR_TRIGGER) != 0;
            bool surgeCurrent = (order[7] & TDR_SIG_TRIGGER) != 0;

            byte[] tdrStart = new byte[8];
            Array.Copy(order, 1, tdrStart, 1, 7);
            sendMessage(new CanMessage((int)Const.Signal.SI_TDRSTART, tdrStart));

            for (int frame = 0; frame < frames; frame++)
            {
                byte[] samples = traceFrame(start + frame * Const.TdrBytePerFrame * stepWidth, stepWidth, gain, pulseWidth, atShot, surgeCurrent);
                sendMessage(new CanMessage(TDR_FRAME_ID | frame, samples));
            }
        }

        /// <summary>
        /// The traces of a multishot capture (order as MultishotCaptureBuilder builds it: gain code
        /// in byte 1, pulse width code and range index in the high and low nibble of byte 2, flags
        /// in byte 3): the multishot start (bytes 0-1 number of traces, bytes 2-3 samples per
        /// trace, big-endian) and the samples in SI_MULTISHOT_FRAME frames of 8, trace after
        /// trace. The range index gives the samples per trace; each sample is one 10 ns point, as
        /// the program takes them (RangeVisitor: step 1 on every multishot range). A TDR capture
        /// sends one trace of the cable, ICE one of the surge current; an ARM or burn ARM capture
        /// fills the memory with traces that all show the arc.
        /// </summary>
        private void sendMultishotTraces(byte[] order)
        {
            int gain = legacyGainCode(order[1]);
            int pulseWidth = order[2] >> 4;
            bool surgeCurrent = (order[3] & MS_ICE) != 0;
            bool atArc = (order[3] & (MS_ARM | MS_BURN_ARM)) != 0;

            AbstractRange range = surgeCurrent ? (AbstractRange)new IceMultishotRange() : new MultishotRange();
            range.requestTraceTimeUSec(MS_SHORTEST_TRACE_USEC * (1 << (order[2] & 0x0F)));
            int samplesPerTrace = Math.Min(range.SamplesPerTrace, MS_LONGEST_TRACE_SAMPLES);
            int traces = atArc ? MS_MEMORY_SAMPLES / samplesPerTrace : 1;

            byte[] txStart = new byte[8];
            txStart[0] = (byte)(traces >> 8);
            txStart[1] = (byte)traces;
            txStart[2] = (byte)(samplesPerTrace >> 8);
            txStart[3] = (byte)samplesPerTrace;
            sendMessage(new CanMessage((int)Const.Signal.SI_MULTISHOT_TX_START, txStart));

            // the simulated cable gives every shot the same trace: its frames are made once
            List<byte[]> frames = new List<byte[]>();
            for (int sample = 0; sample < samplesPerTrace; sample += Const.TdrBytePerFrame)
            {
                frames.Add(traceFrame(sample - MS_PULSE_LEAD, 1, gain, pulseWidth, atArc, surgeCurrent));
            }
            for (int trace = 0; trace < traces; trace++)
            {
                foreach (byte[] samples in frames)
                {
                    sendMessage(new CanMessage((int)Const.Signal.SI_MULTISHOT_FRAME, samples));
                }
            }
        }

        /// <summary>
        /// The multishot gain code as the gain code of CM_Capture that tdrSample takes: each step
        /// of MultishotGain's index attenuates as one step of the legacy code, and both boards'
        /// default gains give the same trace.
        /// </summary>
        private static int legacyGainCode(byte multishotCode)
        {
            MultishotGain msGain = new MultishotGain();
            for (byte index = 0; index <= msGain.MaxValue; index++)
            {
                msGain.Index = index;
                if (msGain.Code == multishotCode)
                {
                    break;
                }
            }
            return msGain.Index + LegacyGain.LEGACY_GAIN_DEFAULT - MultishotGain.MULTISHOT_DEFAULT_GAIN_INDEX;
        }

        /// <summary>
        /// One frame of Const.TdrBytePerFrame samples: trace samples first, first + step, ...
        /// of the cable's trace (with the arc when atShot) or of the surge current; samples
        /// before the pulse (below 0) are on the zero line.
        /// </summary>
        private byte[] traceFrame(int first, int step, int gain, int pulseWidth, bool atShot, bool surgeCurrent)
        {
            byte[] samples = new byte[Const.TdrBytePerFrame];
            for (int i = 0; i < samples.Length; i++)
            {
                int index = first + i * step;
                samples[i] = index < 0 ? (byte)128 : surgeCurrent ? surgeCurrentSample(index, gain) : tdrSample(index, gain, pulseWidth, atShot);
            }
            return samples;
        }

        /// <summary>
        /// One sample of the simulated cable's trace, an unsigned byte centred on 128: the launch
        /// pulse (4 + 4 * pulse width code samples wide, then decaying) and the reflection of the
        /// open cable end at CABLE_END_SAMPLE, same polarity, weaker and more spread. A higher
        /// gain code attenuates (the gain search raises the code while the trace overmodulates).
        /// At the shot the arc at FAULT_SAMPLE reflects inverted and hides the cable end; the
        /// unit's surge capacitor, a short for the pulse, sends that reflection back to the arc,
        /// so it returns every FAULT_SAMPLE with the arc's polarity, each round trip 0.8 times
        /// as strong and spread by the square of the round trips (as the cable disperses it).
        /// </summary>
        private byte tdrSample(int index, int gain, int pulseWidth, bool atShot)
        {
            int width = 4 + 4 * pulseWidth;
            // the leading edge overshoots by up to 10 %: a fitting gain clips only the first samples
            double deviation = index < width ? 100.0 + 10.0 / (1 + index) : 100.0 * Math.Exp(-(index - width) / 12.0);
            int fromEnd = index - (atShot ? FAULT_SAMPLE : CABLE_END_SAMPLE);
            double reflection = atShot ? -60.0 : 40.0;
            for (int trip = 1; fromEnd >= 0; trip++)
            {
                deviation += fromEnd < width ? reflection : reflection * Math.Exp(-(fromEnd - width) / (25.0 * trip * trip));
                fromEnd = atShot ? fromEnd - FAULT_SAMPLE : -1;
                reflection *= 0.8;
            }
            return sampleByte(deviation, gain);
        }

        /// <summary>
        /// One sample of the surge current at the shot (ICE), an unsigned byte centred on 128: the
        /// wave runs between the capacitor and the arc at FAULT_SAMPLE (a round trip, as every
        /// sample index is), so the current flips its sign with every round trip and loses part
        /// of its amplitude each time. The gain code attenuates as in tdrSample.
        /// </summary>
        private byte surgeCurrentSample(int index, int gain)
        {
            int roundTrip = index / FAULT_SAMPLE;
            double deviation = 80.0 * Math.Pow(0.7, roundTrip) * (roundTrip % 2 == 0 ? 1 : -1);
            return sampleByte(deviation, gain);
        }

        /// <summary>
        /// A deviation from the zero line as an unsigned sample byte centred on 128, attenuated by
        /// the gain code (a higher code attenuates) and clipped to the byte's range.
        /// </summary>
        private static byte sampleByte(double deviation, int gain)
        {
            double scale = (72 - gain) / 50.0;
            int value = 128 + (int)Math.Round(deviation * scale);
            return (byte)Math.Max(0, Math.Min(255, value));
        }

        /// <summary>
        /// While HV is on the unit reports its readings every HV_REPORT_MS (SI_HVINFO: URef,
        /// IMon, UMon, USet as big-endian converter counts), and the keep-alive goes with them.
        /// </summary>
        private void stepHVReports(long now)
        {
            switch (currentHVState)
            {
                case Const.HVState.ST_HVENABLED:
                case Const.HVState.ST_HVREADY:
                case Const.HVState.ST_HVON_DISCHARGED:
                case Const.HVState.ST_HVON:
                case Const.HVState.ST_DISCHARGING:
                case Const.HVState.ST_HVON_DISCHARGING:
                    break;
                default:
                    return;
            }
            if (now - lastHVReport < HV_REPORT_MS * TimeSpan.TicksPerMillisecond)
            {
                return;
            }
            lastHVReport = now;

            int uref = UREF_COUNTS;
            int umon = (int)Math.Round(chargeCounts);
            // the supply delivers its current while it charges
            int imon = currentAction == Const.Action.AC_ChargingUp ? uref : 0;
            int uset = uref * nominalValue / WIPER_MAX;
            byte[] data = new byte[8];
            data[0] = (byte)(uref >> 8);
            data[1] = (byte)uref;
            data[2] = (byte)(imon >> 8);
            data[3] = (byte)imon;
            data[4] = (byte)(umon >> 8);
            data[5] = (byte)umon;
            data[6] = (byte)(uset >> 8);
            data[7] = (byte)uset;
            sendMessage(new CanMessage((int)Const.Signal.SI_HVINFO, data));

            actualVoltage = unitVoltage() * chargeCounts / UREF_COUNTS;
            if (hvEnabled)
            {
                sendKeepAlive();
            }
        }

        /// <summary>
        /// The unit's maximum voltage in kV, which the program's HV readings scale to.
        /// </summary>
        private static double unitVoltage()
        {
            return SettingsSingleton.getInstance().UnitSettings.Voltage;
        }

        #endregion



        /// <summary>
        /// The explicit interface event wraps the same backing delegate as the public event. The
        /// first subscriber is assigned directly, and later subscribers lock on the current
        /// delegate instance.
        /// </summary>
        event EventHandler<KeepAlive> HardwareInterface.keepAliveEvent
        {
            add 
            {
                if (keepAliveEvent != null)
                {
                    lock (keepAliveEvent)
                    {
                        keepAliveEvent += value;
                    }
                }
                else
                {
                    keepAliveEvent = value;
                }
            }
            remove 
            {
                if (keepAliveEvent != null)
                {

                    lock (keepAliveEvent)
                    {
                        keepAliveEvent -= value;
                    }
                }
            }
        }
    }
}
