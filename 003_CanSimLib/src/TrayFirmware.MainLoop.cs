using System;
using CanSimLib;

/// <summary>
/// The tray firmware's start (mainInit) and main loop (mainLoop): the CAN message objects that
/// CanSim fills and empties, the command handling, the HV sequence, the safety circuit, the
/// converter readings, the self-test, the TDR capture and the reports to the host.
/// </summary>
/// <remarks>
/// A command arrives in one of the receive objects CanSim.tryToPutMessageIn fills (cmd 4); byte 0
/// of its payload is the host's command id (0: not numbered), the meaning of the other bytes depends
/// on the command. Reports go out through two transmit objects (cmd 1) that CanSim hands out with
/// getNextMessageOutId/getNextMessageOutData; once CanSim has taken one, sendCompleted does the
/// bookkeeping. message_out carries the state, error log and safety circuit reports of the send
/// ring and the board, LV, HV, self-test and switch-off reports; message_out_tdr carries the TDR
/// start, trigger and frame messages. Payload byte i is bits 8i..8i+7 of CanSim's ulong.
/// </remarks>
internal partial class TrayFirmware {
    internal const byte FW_VERSION = 2;
    internal const byte FW_RELEASE = 5;
    /// <summary>Board revision code as the revision divider reads (an M4 board).</summary>
    internal const ushort BOARD_REVISION = 15900;
    internal const ushort STATE_HVPS_UREF_FAILED = 16384;
    internal const ushort STATE_EN_BOOTLOADER = 8192;
    internal const ushort STATE_BACKFEED = 256;
    internal const uint STATE_CAPBYPASS_POS = 65536;
    internal const uint STATE_CAN_FULLSPEED = 131072;
    /// <summary>Id bit of a TDR frame; the bits below it hold the frame index.</summary>
    internal const ushort CAN_MARKER_TDR = 1024;
    /// <summary>Loop passes a message may wait for CanSim before it is dropped.</summary>
    internal const ushort SEND_TIMEOUT = 500;
    /// <summary>Timer ticks (16 ms) of the discharge after HV on, and of the long discharge.</summary>
    internal const byte DISCHARGE_TICKS = 30;
    internal const byte LONG_DISCHARGE_TICKS = 150;
    /// <summary>Timer ticks the HV supply needs to start, and to precharge.</summary>
    internal const byte HVPS_START_TICKS = 10;
    internal const byte HVPS_PRECHARGE_TICKS = 10;
    /// <summary>Timer ticks after HV on until URef must be there, and its lowest count.</summary>
    internal const byte UREF_CHECK_TICKS = 20;
    internal const ushort UREF_MIN = 1000;
    internal const byte RELEASE_SHOOT_TICKS = 6;
    /// <summary>Timer ticks of a live capture waiting for the host's TDR acknowledge.</summary>
    internal const byte TDR_ACK_TIMEOUT_TICKS = 60;
    /// <summary>Switch-off waits in units of 200 ms.</summary>
    internal const byte SWITCHOFF_CONFIRMATION_TIMEOUT = 150;
    internal const byte MOTOR_NOCAP_PASSES = 16;

    internal static uint canFullSpeed;
    internal static byte capBypass;
    internal static byte resetReason;
    internal static byte pendingReset;
    internal static byte lastTick;
    internal static byte newOrder;
    internal static ushort tdrFirstFrame;
    internal static byte tdrChangedTrace;
    internal static byte ticksSinceHvOn;
    internal static safetycircuit_t lastSafetyReported;
    internal static hvstate_t lastReportedState;
    internal static action_t lastReportedAction;
    internal static uint lastReportedFlags;
    internal static action_t lastMotorAction;
    internal static byte onOffPressed;
    internal static ushort waitSendTdr;

    // ---------------------------------------------------------------- start and main loop

    /// <summary>
    /// Power-up: all outputs to their reset values, CAN receive objects armed, I/O, TDR, HVPS and
    /// motor control initialised. The inputs (PINx) are left as the Simulator drives them.
    /// </summary>
    internal static void mainInit() {
        CanSim.cmdObjects.Clear();
        PORTA = PORTB = PORTC = PORTD = PORTE = PORTF = PORTG = 0;
        DDRA = DDRB = DDRC = DDRD = DDRE = DDRF = DDRG = 0;
        EIMSK = 0;
        EICRB = 0;
        outData = 0;
        handle = 0;
        active = false;

        resetReason = (pendingReset == 0) ? (byte) 1 : pendingReset;
        pendingReset = 0;
        flags = 0;
        canFullSpeed = 0;
        capBypass = 0;
        hvstate = hvstate_t.STATIC;
        action = action_t.NONE;
        safetyCircuit = safetycircuit_t.SC_CLOSED;
        lastSafetyReported = safetycircuit_t.SC_CLOSED;
        lastReportedState = hvstate_t.STATIC;
        lastReportedAction = action_t.NONE;
        lastReportedFlags = 0;
        lastMotorAction = action_t.NONE;
        hostAvailable = 0;
        lastCommandID = 0;
        first = 1;
        sending = 0;
        posRD = 0;
        posWR = 0;
        sendBuffer.items = new item_t[sendBuffer_t.SIZE];
        message_out = new st_cmd_t();
        message_out_tdr = new st_cmd_t();
        sendLog = sendBoardInfo = sendLvInfo = sendHvInfo = toSend_t.NOTHING;
        sendTdrStart = sendTdrFrame = sendSwitchOff = sendSelftest = sendTdrTriggered = toSend_t.NOTHING;
        waitForAck = 0;
        waitForAckTdr = 0;
        waitSend = 0;
        waitSendTdr = 0;
        switchOffState = switchOffState_t.SO_NONE;
        switchOffConfirmationTimeout = 0;
        onOffPressed = 0;
        nominalValue = 0;
        HVcommand = command_t.CMD_NONE;
        settings = new settings_t();
        settingReceived = 0;
        hasBackfeedOption = 0;
        backfeedSwitchClosed = 0;
        bfKnockKnock = new bfKnockKnock_t();
        selftest = new selftest_t();
        wiperAdjust = new wiperAdjust_t();
        hvdata = new hvdata_t();
        lvdata = new lvdata_t();
        mcp = new mcp_t();
        mcp3424 = new mcp3424_t();
        ds3501 = new DS3501_t();
        dischargeTimer = 0;
        longDischargeTime = 0;
        releaseShootTimer = 0;
        chargingTimer = 0;
        checkforUref = 0;
        waitForHVPS = 0;
        ticksSinceHvOn = 0;
        cnt_70ms = 0;
        cnt_200ms = 0;
        lastTick = cnt_16ms;

        // TDR unit
        tdrState = tdr_state_t.TS_None;
        tdrOrder = new tdrCapture_t();
        tdrParams = new tdrCapture_t();
        tdrParamsValid = 0;
        tdrFrame.samples = new byte[tdrFrame_t.MAX_SAMPLES];
        tdrFrame.previous = new byte[tdrFrame_t.MAX_SAMPLES];
        tdrFrame.length = 0;
        tdrFrameIdx = 0;
        tdrFirstFrame = 0;
        tdrChangedTrace = 0;
        orderDone = 1;
        newOrder = 0;
        keepOn = 1;
        firstChange = 65535;
        phaseSelectionEnabled = 0;
        phasePinsAquired = 0;
        pulseBoardType = pulseBoard_t.BT_2_5kV;
        T3060new = 0;
        addr = 66;
        recaptureSlowDown = 0;
        loadParams = new LoadParams();

        // motor control
        initState = initState_t.INIT;
        moduleState = motorctrl_moduleState_t.MODULE_IDLE;
        motorStoppedByIRQ = microswitch_t.MS_NONE;
        step = 0;
        motorOnTime = 0;

        state_init();
        io_init();
        i2c_init();
        tdr_init();
        hvpsctrl_init(0);

        rxCtrl.mobs = new st_cmd_t[rxCtrl_t.COUNT];
        rxCtrl.received = 0;
        for (int n = 0; n < rxCtrl_t.COUNT; n++) {
            can_armRx(ref rxCtrl.mobs[n]);
        }
        canInitDone = 1;
        state_setState(hvstate_t.POWEREDUP, action_t.NONE);
    }

    /// <summary>
    /// One pass of the main loop: timers, inputs, commands, the running sequences, then the
    /// reports to the host.
    /// </summary>
    internal static void mainLoop() {
        byte ticks = (byte) (cnt_16ms - lastTick);
        lastTick = cnt_16ms;

        if (state_hvState() == hvstate_t.POWEREDUP) {
            powerUpCheck();
        }

        can_pollSent();
        can_receive();
        if (pendingReset != 0) {
            mainInit();
            return;
        }

        readConverters(ticks);
        adjustWiper();
        checkSafetyCircuit();
        checkOnOffKey();
        checkBackfeed();
        if (settingReceived != 0 && initState != initState_t.INIT_DONE) {
            motorctrl_init(bModeSwitchAvailable, bCapSwitchAvailable);
        }
        else {
            motorctrl_getMotorDone(state_idleAction());
        }
        motorNoCapDone();
        hvpsctrl_getHvpsDone(state_idleAction());
        hvSequence(ticks);
        selftestStep();
        tdr_run(ticks);
        periodicReports(ticks);
        can_sendNext();
    }

    /// <summary>
    /// The power-up check: the converters and the potentiometer must answer on the I²C bus.
    /// </summary>
    internal static unsafe void powerUpCheck() {
        byte* value = stackalloc byte[3];
        ioi2c_writeToDeviceNoAddr(mcp3424_t.ADDR_PWR, mcp3424_t.CONFIG);
        ioi2c_readFromDeviceNoAddr(mcp3424_t.ADDR_PWR, 3, value);
        mcp3424.pwrOk = (byte) ((value[2] & 0x7F) == mcp3424_t.CONFIG ? 1 : 0);
        ioi2c_writeToDeviceNoAddr(mcp3424_t.ADDR_HVS, mcp3424_t.CONFIG);
        ioi2c_readFromDeviceNoAddr(mcp3424_t.ADDR_HVS, 3, value);
        mcp3424.hvsOk = (byte) ((value[2] & 0x7F) == mcp3424_t.CONFIG ? 1 : 0);
        setWiperValue(0, 1);
        ioi2c_readFromDevice(DS3501_t.ADDR, DS3501_t.REG_WIPER, 1, value);
        ds3501.ok = (byte) (value[0] == 0 ? 1 : 0);
        // every channel once, so that the first reports have all readings
        for (int n = 0; n < 4; n++) {
            readConvertersNow();
        }
        state_setState(hvstate_t.SELFTESTDONE, action_t.NONE);
        if (ds3501.ok == 0) {
            state_logError(error_t.DS3501Failed, 0, 0);
        }
        if (mcp3424.pwrOk == 0) {
            state_logError(error_t.MCP3424_PWRFailed, 0, 0);
        }
        if (mcp3424.hvsOk == 0) {
            state_logError(error_t.MCP3424_HVSFailed, 0, 0);
        }
    }

    // ---------------------------------------------------------------- CAN message objects

    internal static void can_armRx(ref st_cmd_t m) {
        handle = (byte) (handle + 1u);
        m.handle = handle;
        m.cmd = st_cmd_t.CMD_RX;
        m.mob = new Cmd();
        m.mob.handle = handle;
        m.mob.cmd = st_cmd_t.CMD_RX;
        m.mob.status = st_cmd_t.STATUS_NOT_COMPLETED;
        CanSim.cmdObjects.Add(m.mob);
    }

    internal static void can_send(ref st_cmd_t m, ushort id, data_t d) {
        handle = (byte) (handle + 1u);
        m.handle = handle;
        m.cmd = st_cmd_t.CMD_TX;
        m.id = id;
        m.data = d;
        m.mob = new Cmd();
        m.mob.handle = handle;
        m.mob.cmd = st_cmd_t.CMD_TX;
        m.mob.id = id;
        m.mob.data = d.raw;
        m.mob.status = st_cmd_t.STATUS_NOT_COMPLETED;
        CanSim.cmdObjects.Add(m.mob);
    }

    internal static byte can_busy(ref st_cmd_t m) {
        return (byte) (m.mob != null ? 1 : 0);
    }

    /// <summary>
    /// A transmit object CanSim has taken is removed from its list and its signal goes to
    /// sendCompleted. One nobody takes within SEND_TIMEOUT passes is withdrawn and counts as done, so the reports
    /// behind it are not blocked.
    /// </summary>
    internal static void can_poll(ref st_cmd_t m, ref ushort waited) {
        if (m.mob == null) {
            return;
        }
        if (m.mob.status == st_cmd_t.STATUS_COMPLETED) {
            CanSim.cmdObjects.Remove(m.mob);
            ushort id = m.id;
            m.mob = null;
            waited = 0;
            sendCompleted(id);
            return;
        }
        waited = (ushort) (waited + 1u);
        if (waited >= SEND_TIMEOUT) {
            CanSim.cmdObjects.Remove(m.mob);
            ushort id = m.id;
            m.mob = null;
            waited = 0;
            sendCompleted(id);
        }
    }

    internal static void can_pollSent() {
        can_poll(ref message_out, ref waitSend);
        can_poll(ref message_out_tdr, ref waitSendTdr);
    }

    /// <summary>
    /// Every filled receive object, in order, is handled and armed again.
    /// </summary>
    internal static void can_receive() {
        for (int n = 0; n < rxCtrl.mobs.Length; n++) {
            Cmd mob = rxCtrl.mobs[n].mob;
            if (mob == null || mob.status != st_cmd_t.STATUS_COMPLETED) {
                continue;
            }
            data_in.id = mob.id;
            data_in.data.raw = mob.data;
            mob.status = st_cmd_t.STATUS_NOT_COMPLETED;
            rxCtrl.received = rxCtrl.received + 1u;
            handleCommand();
            if (pendingReset != 0) {
                return;
            }
        }
    }

    // ---------------------------------------------------------------- reports

    /// <summary>
    /// 1 while a motor or HVPS range move runs; the HV sequence does not take the action from it.
    /// </summary>
    internal static byte state_actionBusy() {
        switch (action) {
            case action_t.ACTIONMCSWITCHTOARM:
            case action_t.ACTIONMCSWITCHTODIRECT:
            case action_t.ACTIONMCSWITCHTOPARALLEL:
            case action_t.ACTIONMCSWITCHTOSERIAL:
            case action_t.ACTIONMCSWITCHTOGROUND:
            case action_t.ACTIONMCSWITCHTONOCAP:
            case action_t.ACTIONHVPSSWITCHRANGE:
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// The action a finished motor or HVPS range move returns to: waiting for the nominal value
    /// while a measuring mode is taken, else none.
    /// </summary>
    internal static action_t state_idleAction() {
        return (HVcommand != command_t.CMD_NONE) ? action_t.ACTIONWAITFORNOMINAL : action_t.NONE;
    }

    /// <summary>
    /// The state as the host numbers it: the three steps of starting the HV supply all read as
    /// HV enabled.
    /// </summary>
    internal static byte state_wireState() {
        switch (hvstate) {
            case hvstate_t.HVSTARTING:
            case hvstate_t.HVCHARGING:
                return (byte) hvstate_t.HVSTARTING;
            default:
                return (byte) hvstate;
        }
    }

    /// <summary>
    /// The state flags with the striker positions, the cap bypass and the bus speed added.
    /// </summary>
    internal static uint state_flags() {
        uint f = flags;
        if (io_getHVStriker() != 0) {
            f = f | 64u;
        }
        if (io_getDischargeStriker() != 0) {
            f = f | 128u;
        }
        if (capBypass != 0) {
            f = f | STATE_CAPBYPASS_POS;
        }
        return f | canFullSpeed;
    }

    internal static data_t state_snapshot() {
        data_t d = new data_t();
        d[0] = state_wireState();
        d[1] = (byte) action;
        d[2] = lastCommandID;
        return d;
    }

    /// <summary>
    /// Puts a report into the send ring. A full ring drops its oldest report.
    /// </summary>
    internal static void state_queue(signal_t signal, data_t d) {
        byte next = (byte) ((posWR + 1) % sendBuffer_t.SIZE);
        if (next == posRD) {
            posRD = (byte) ((posRD + 1) % sendBuffer_t.SIZE);
        }
        sendBuffer.items[posWR].id = (ushort) signal;
        sendBuffer.items[posWR].data = d;
        posWR = next;
    }

    internal static void state_queueState() {
        data_t d = state_snapshot();
        uint f = state_flags();
        d[3] = (byte) f;
        d[4] = (byte) (f >> 8);
        d[5] = (byte) (f >> 16);
        d[6] = resetReason;
        lastReportedState = hvstate;
        lastReportedAction = action;
        lastReportedFlags = f;
        state_queue(signal_t.SI_STATE, d);
    }

    /// <summary>
    /// Changes state and action; any change of them or of the flags is reported.
    /// </summary>
    internal static void state_setState(hvstate_t hs, action_t ac) {
        hvstate = hs;
        action = ac;
        if (hs != lastReportedState || ac != lastReportedAction || state_flags() != lastReportedFlags) {
            state_queueState();
        }
    }

    internal static void state_logError(error_t error, byte param1, byte param2) {
        data_t d = state_snapshot();
        d[3] = (byte) error;
        d[4] = param1;
        d[5] = param2;
        state_queue(signal_t.SI_ERRORLOG, d);
    }

    internal static void state_reportSafety(safetycircuit_t cause) {
        data_t d = state_snapshot();
        d[3] = (byte) cause;
        lastSafetyReported = cause;
        state_queue(signal_t.SI_SAFETY_CIRCUIT, d);
    }

    /// <summary>
    /// Starts the next report on a free transmit object: first the ring, then the pending
    /// reports; TDR messages have their own object.
    /// </summary>
    internal static void can_sendNext() {
        data_t d;
        if (can_busy(ref message_out) == 0) {
            if (sending == 0 && posRD != posWR) {
                msgSending = sendBuffer.items[posRD];
                posRD = (byte) ((posRD + 1) % sendBuffer_t.SIZE);
                sending = 1;
                can_send(ref message_out, msgSending.id, msgSending.data);
            }
            else if (sendSelftest == toSend_t.PENDING) {
                d = new data_t();
                d[0] = lastCommandID;
                d[1] = (byte) selftest.moduleState;
                d[2] = (byte) selftest.errorState;
                d[3] = selftest.errorDetail;
                sendSelftest = toSend_t.SENDING;
                can_send(ref message_out, (ushort) signal_t.SI_SELFTEST, d);
            }
            else if (sendSwitchOff == toSend_t.PENDING) {
                d = new data_t();
                sendSwitchOff = toSend_t.SENDING;
                can_send(ref message_out, (ushort) signal_t.SI_SWITCHOFF, d);
            }
            else if (sendBoardInfo == toSend_t.PENDING) {
                d = new data_t();
                d[0] = FW_VERSION;
                d[1] = FW_RELEASE;
                d[2] = 0;
                d[3] = (byte) (BOARD_REVISION >> 8);
                d[4] = (byte) (BOARD_REVISION & 0xFF);
                d[5] = 0;
                sendBoardInfo = toSend_t.SENDING;
                can_send(ref message_out, (ushort) signal_t.SI_BOARDINFO, d);
            }
            else if (sendLvInfo == toSend_t.PENDING) {
                d = new data_t();
                d[0] = (byte) (lvdata.battery >> 8);
                d[1] = (byte) lvdata.battery;
                d[2] = lvdata.supply5V;
                d[3] = (byte) (lvdata.external >> 8);
                d[4] = (byte) lvdata.external;
                d[5] = (byte) lvdata.temperature;
                // the rails are read in 1.44375 mV counts and sent in 183.52 mV counts
                d[6] = (byte) Math.Min(255, lvdata.rail12V * 1.44375 / 183.52);
                d[7] = (byte) Math.Min(255, lvdata.rail24V * 1.44375 / 183.52);
                sendLvInfo = toSend_t.SENDING;
                can_send(ref message_out, (ushort) signal_t.SI_LVINFO, d);
            }
            else if (sendHvInfo == toSend_t.PENDING) {
                d = new data_t();
                d[0] = (byte) (hvdata.uref >> 8);
                d[1] = (byte) hvdata.uref;
                d[2] = (byte) (hvdata.imon >> 8);
                d[3] = (byte) hvdata.imon;
                d[4] = (byte) (hvdata.umon >> 8);
                d[5] = (byte) hvdata.umon;
                d[6] = (byte) (hvdata.uset >> 8);
                d[7] = (byte) hvdata.uset;
                sendHvInfo = toSend_t.SENDING;
                can_send(ref message_out, (ushort) signal_t.SI_HVINFO, d);
            }
            else if (sendLog == toSend_t.PENDING) {
                d = new data_t();
                d[0] = (byte) tdrState;
                d[1] = (byte) hvstate;
                d[2] = (byte) action;
                sendLog = toSend_t.SENDING;
                can_send(ref message_out, (ushort) signal_t.SI_LOG, d);
            }
        }
        tdr_sendNext();
    }

    /// <summary>
    /// The TDR messages: the trigger report, then for a new or changed trace its start report and
    /// its frames. A frame's id is CAN_MARKER_TDR + frame index within the trace (0..255), which
    /// is how the host's BackendConnector numbers them; its 8 bytes are 8 samples. A changed trace
    /// starts at the frame of the first changed sample; the host keeps the frames before it.
    /// </summary>
    internal static unsafe void tdr_sendNext() {
        data_t d;
        if (can_busy(ref message_out_tdr) != 0) {
            return;
        }
        if (sendTdrTriggered == toSend_t.PENDING) {
            d = new data_t();
            d[0] = lastCommandID;
            sendTdrTriggered = toSend_t.SENDING;
            can_send(ref message_out_tdr, (ushort) signal_t.SI_TDRTRIGGERED, d);
            return;
        }
        if (sendTdrStart == toSend_t.NOTHING && sendTdrFrame == toSend_t.NOTHING) {
            ushort startIndex;
            if (tdr_newFrameAvailable(&startIndex) == 0) {
                return;
            }
            tdrChangedTrace = (byte) (startIndex != 0 ? 1 : 0);
            tdrFirstFrame = (ushort) (startIndex / tdrFrame_t.FRAME_BYTES);
            tdrFrameIdx = tdrFirstFrame;
            sendTdrStart = toSend_t.PENDING;
        }
        if (sendTdrStart == toSend_t.PENDING) {
            d = new data_t();
            d[0] = tdrChangedTrace;
            d[1] = tdrParams.gain;
            d[2] = (byte) ((tdrParams.delayTime << 4) | (tdrParams.pulseWidth & 0x0F));
            d[3] = (byte) (tdrParams.start >> 8);
            d[4] = (byte) tdrParams.start;
            d[5] = tdrParams.step;
            d[6] = (byte) (tdrParams.frames - 1);
            d[7] = tdrParams.flags;
            sendTdrStart = toSend_t.SENDING;
            can_send(ref message_out_tdr, (ushort) signal_t.SI_TDRSTART, d);
            return;
        }
        if (sendTdrFrame == toSend_t.NOTHING || sendTdrStart != toSend_t.NOTHING) {
            return;
        }
        if (tdrFrameIdx >= tdrParams.frames) {
            // the whole trace is out; a live capture waits for the host's acknowledge
            sendTdrFrame = toSend_t.NOTHING;
            waitForAckTdr = 1;
            recaptureSlowDown = 0;
            return;
        }
        d = new data_t();
        for (int n = 0; n < tdrFrame_t.FRAME_BYTES; n++) {
            d[n] = tdrFrame.samples[tdrFrameIdx * tdrFrame_t.FRAME_BYTES + n];
        }
        ushort frameId = (ushort) (CAN_MARKER_TDR | tdrFrameIdx);
        sendTdrFrame = toSend_t.SENDING;
        can_send(ref message_out_tdr, frameId, d);
    }

    /// <summary>
    /// Every 200 ms the HV readings go out while HV is on, as long as the HV supply's reference
    /// (URef) is there: the host scales the output by it, and without it (before HV ON is pressed,
    /// after the safety circuit has dropped it) the reading means nothing. Every second the LV
    /// readings go out, once a host has spoken.
    /// </summary>
    internal static void periodicReports(byte ticks) {
        if (state_isHostAvailable() == 0) {
            return;
        }
        cnt_200ms = (byte) (cnt_200ms + ticks);
        if (cnt_200ms < 12) {
            return;
        }
        cnt_200ms = 0;
        switch (hvstate) {
            case hvstate_t.HVSTARTING:
            case hvstate_t.HVCHARGING:
            case hvstate_t.HVREADY:
            case hvstate_t.HVON_DISCHARGED:
            case hvstate_t.HVON:
            case hvstate_t.DISCHARGING_TO_OFF:
            case hvstate_t.DISCHARGING_TO_ON:
                if (sendHvInfo == toSend_t.NOTHING && hvdata.uref != 0) {
                    sendHvInfo = toSend_t.PENDING;
                }
                break;
        }
        inStateCnt = (ushort) (inStateCnt + 1u);
        if (inStateCnt >= 5) {
            inStateCnt = 0;
            if (sendLvInfo == toSend_t.NOTHING) {
                sendLvInfo = toSend_t.PENDING;
            }
        }
        if (switchOffState == switchOffState_t.SO_WAIT_CONFIRMATION) {
            switchOffConfirmationTimeout = (byte) (switchOffConfirmationTimeout + 1u);
            if (switchOffConfirmationTimeout >= SWITCHOFF_CONFIRMATION_TIMEOUT) {
                switchOff();
            }
        }
    }

    // ---------------------------------------------------------------- commands

    /// <summary>
    /// Handles data_in. Ids below 16 belong to the boot loader and are not for the application.
    /// A numbered command repeated with the same id is a retransmission: it is answered with the
    /// state but not carried out again. A command the state does not allow, or one the firmware
    /// does not know, is answered with an error log (CommandRefused, byte 4 the command).
    /// </summary>
    internal static void handleCommand() {
        ushort cmd = data_in.id;
        byte cmdId = data_in.data[0];
        if (cmd < 16) {
            return;
        }
        state_setHostAvailable();
        if (cmdId != 0) {
            if (setLastCommandId(cmdId) != 0) {
                state_queueState();
                return;
            }
        }
        else {
            lastCommandID = 0;
        }
        byte arg = data_in.data[1];
        byte ok = 1;
        switch ((canCmd_t) cmd) {
            case canCmd_t.CM_REQUEST_STATE:
                state_queueState();
                if (arg != 1) {
                    sendBoardInfo = toSend_t.PENDING;
                    sendLvInfo = toSend_t.PENDING;
                }
                break;
            case canCmd_t.CM_Aquire:
                sendBoardInfo = toSend_t.PENDING;
                state_queueState();
                break;
            case canCmd_t.CM_SetSettings:
                ok = cmd_setSettings();
                break;
            case canCmd_t.CM_Boot:
                ok = cmd_boot(arg);
                break;
            case canCmd_t.CM_CANAutoBaud:
                canFullSpeed = (arg != 0) ? STATE_CAN_FULLSPEED : 0u;
                state_queueState();
                break;
            case canCmd_t.CM_ACKNOWLEDGE:
                waitForAck = 0;
                break;
            case canCmd_t.CM_TDR_ACKNOWLEDGE:
                waitForAckTdr = 0;
                break;
            case canCmd_t.CM_EnableHv:
                ok = cmd_enableHv(arg);
                break;
            case canCmd_t.CM_Hipot:
                ok = cmd_mode(command_t.CMD_HIPOT);
                break;
            case canCmd_t.CM_ARM:
                ok = cmd_mode(command_t.CMD_ARM);
                break;
            case canCmd_t.CM_Pinpointing:
                ok = cmd_mode(command_t.CMD_PINPOINTING);
                break;
            case canCmd_t.CM_Burn:
                ok = cmd_mode(command_t.CMD_BURN);
                break;
            case canCmd_t.CM_SurgePulse:
                ok = cmd_mode(command_t.CMD_SURGEPULSE);
                break;
            case canCmd_t.CM_Nominal:
                ok = cmd_nominal(data_in.data[7]);
                break;
            case canCmd_t.CM_HvOff:
                if (hvstate == hvstate_t.HVOFF || hvstate == hvstate_t.DISCHARGING_TO_OFF) {
                    state_queueState();
                }
                switchHVOff();
                break;
            case canCmd_t.CM_ReleaseShoot:
                ok = cmd_releaseShoot();
                break;
            case canCmd_t.CM_TDR:
                ok = cmd_tdr();
                break;
            case canCmd_t.CM_Capture:
                ok = cmd_capture();
                break;
            case canCmd_t.CM_CaptureAbort:
                tdr_cancel();
                tdr_keepOn(arg);
                newOrder = 0;
                sendTdrStart = toSend_t.NOTHING;
                sendTdrFrame = toSend_t.NOTHING;
                break;
            case canCmd_t.CM_SwitchOff:
                if ((arg & 1) != 0) {
                    switchOffState = switchOffState_t.SO_NONE;
                }
                else {
                    switchOff();
                }
                break;
            case canCmd_t.CM_Selftest:
                ok = cmd_selftest();
                break;
            case canCmd_t.CM_SwitchToARM:
                ok = cmd_motor(action_t.ACTIONMCSWITCHTOARM);
                break;
            case canCmd_t.CM_SwitchToDirect:
                ok = cmd_motor(action_t.ACTIONMCSWITCHTODIRECT);
                break;
            case canCmd_t.CM_SwitchToParallel:
                ok = cmd_motor(action_t.ACTIONMCSWITCHTOPARALLEL);
                break;
            case canCmd_t.CM_SwitchToSerial:
                ok = cmd_motor(action_t.ACTIONMCSWITCHTOSERIAL);
                break;
            case canCmd_t.CM_SwitchToCapBypass:
                ok = cmd_motor(action_t.ACTIONMCSWITCHTONOCAP);
                break;
            case canCmd_t.CM_HpdMode:
                ok = cmd_hpdMode(arg);
                break;
            case canCmd_t.CM_HVStrikerUp:
            case canCmd_t.CM_HVStrikerDown:
            case canCmd_t.CM_DischargeStrikerUp:
            case canCmd_t.CM_DischargeStrikerDown:
            case canCmd_t.CM_BothStrikersUp:
            case canCmd_t.CM_BothStrikersDown:
                ok = cmd_striker((canCmd_t) cmd);
                break;
            case canCmd_t.CM_BackfeedSwitchOpen:
                setBackfeedSwitch(0);
                state_queueState();
                break;
            case canCmd_t.CM_BackfeedSwitchClose:
                setBackfeedSwitch(1);
                state_queueState();
                break;
            case canCmd_t.CM_BackfeedEnable:
                setBackfeedEnable(1);
                state_queueState();
                break;
            case canCmd_t.CM_BackfeedDisable:
                setBackfeedEnable(0);
                state_queueState();
                break;
            default:
                ok = 0;
                break;
        }
        if (ok == 0) {
            state_logError(error_t.CommandRefused, (byte) cmd, (byte) (cmd >> 8));
        }
    }

    /// <summary>
    /// Takes the unit configuration; allowed after the power-up check and while HV is off. The
    /// first settings end the power-up (state HV off) and start the motor initialisation. They
    /// are answered with the safety circuit and then the state, so the host knows both before a
    /// measurement.
    /// </summary>
    internal static byte cmd_setSettings() {
        if (hvstate != hvstate_t.SELFTESTDONE && hvstate != hvstate_t.HVOFF) {
            return 0;
        }
        settings.unitType = data_in.data[1];
        settings.voltageLevel = data_in.data[2];
        settings.options = data_in.data[3];
        settings.pulseBoard = (pulseBoard_t) data_in.data[5];
        hasBackfeedOption = (byte) ((settings.options & settings_t.OPT_BACKFEED) != 0 ? 1 : 0);
        // unit types 4 and 5 are the TDR-only units: no mode switch; the dual stage units have the
        // parallel/serial switch
        byte tdrOnly = (byte) (settings.unitType == 4 || settings.unitType == 5 ? 1 : 0);
        tdr_setBoardType(settings.pulseBoard, (byte) (settings.unitType == 5 ? 1 : 0));
        if (settings.pulseBoard == pulseBoard_t.BT_R4_4P || settings.pulseBoard == pulseBoard_t.BT_R4_8P) {
            tdr_enablePhaseSelector();
        }
        hvpsctrl_init((byte) ((settings.options & settings_t.OPT_DUALSTAGE) != 0 ? 1 : 0));
        if (settingReceived == 0) {
            bModeSwitchAvailable = (byte) (tdrOnly == 0 && settings.unitType != 0 ? 1 : 0);
            bCapSwitchAvailable = (byte) ((settings.options & settings_t.OPT_DUALSTAGE) != 0 ? 1 : 0);
            initState = initState_t.INIT;
        }
        settingReceived = 1;
        if (hvstate != hvstate_t.HVOFF) {
            hvstate = hvstate_t.HVOFF;
            action = action_t.NONE;
        }
        // the host learns at once what the safety circuit holds (closed: nothing), then the state
        safetyCircuit = readSafetyCircuit();
        state_reportSafety(safetyCircuit);
        state_queueState();
        return 1;
    }

    internal static byte cmd_boot(byte arg) {
        switch ((boot_t) arg) {
            case boot_t.BT_HARD_RESET:
                pendingReset = 8;
                return 1;
            case boot_t.BT_APPLICATION_RESTART:
                pendingReset = 4;
                return 1;
            case boot_t.BT_ENABLE_BOOTLOADER:
                set_eeprom_bootflags(0);
                flags = (ushort) (flags | STATE_EN_BOOTLOADER);
                state_queueState();
                return 1;
            case boot_t.BT_SKIP_BOOTLOADER:
                set_eeprom_bootflags(isSkipbootloader());
                flags = (ushort) (flags & ~STATE_EN_BOOTLOADER);
                state_queueState();
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// Starts the HV supply from HV off and reports the safety circuit; refused without settings
    /// or with the emergency stop pressed. Byte 1 = 1 asks for the long discharge. While HV is on,
    /// it leaves the measuring mode and discharges back to HV on (discharged).
    /// </summary>
    internal static byte cmd_enableHv(byte arg) {
        switch (hvstate) {
            case hvstate_t.HVOFF:
                if (settingReceived == 0 || io_getSignal_EXTEMERG() == 0) {
                    return 0;
                }
                longDischargeTime = arg;
                flags = (ushort) (flags & ~STATE_HVPS_UREF_FAILED);
                io_setHVEnable(1);
                io_setHVExt(1);
                io_setInhibit(1);
                chargingTimer = 0;
                state_setState(hvstate_t.HVSTARTING, action_t.NONE);
                // the host shows what still has to be done before HV ON (closed: nothing)
                state_reportSafety(safetyCircuit);
                return 1;
            case hvstate_t.HVSTARTING:
            case hvstate_t.HVCHARGING:
            case hvstate_t.HVREADY:
            case hvstate_t.HVON_DISCHARGED:
                state_queueState();
                return 1;
            case hvstate_t.HVON:
                goToHVOn_Discharged();
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// A measuring mode, taken while HV is on. From HV on (discharged) the strikers open and the
    /// tray waits for the nominal value, still discharged; CM_Nominal then charges it. From HV
    /// on, charged, the capacitor is discharged first, which ends the mode (the host sends it
    /// again once HV on (discharged) is reported).
    /// </summary>
    internal static byte cmd_mode(command_t mode) {
        if (state_actionBusy() != 0) {
            return 0;
        }
        switch (hvstate) {
            case hvstate_t.HVON_DISCHARGED:
                HVcommand = mode;
                nominalValue = 0;
                setWiperValue(0, 1);
                io_setInhibit(1);
                if (hasBackfeedOption != 0) {
                    setBackfeedSwitch(0);
                }
                io_setDischargeStriker(1);
                io_setHVStriker(1);
                state_setState(hvstate_t.HVON_DISCHARGED, action_t.ACTIONWAITFORNOMINAL);
                return 1;
            case hvstate_t.HVON:
                goToHVOn_Discharged();
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// The nominal value (DS3501 wiper, 0..127) the capacitor charges to, once a measuring mode
    /// is taken: charging makes it HV on; 0 stops charging. Not while a switch moves.
    /// </summary>
    internal static byte cmd_nominal(byte value) {
        if (hvstate != hvstate_t.HVON && (hvstate != hvstate_t.HVON_DISCHARGED || HVcommand == command_t.CMD_NONE)) {
            return 0;
        }
        if (state_actionBusy() != 0) {
            return 0;
        }
        if (value > DS3501_t.WIPER_MAX) {
            value = DS3501_t.WIPER_MAX;
        }
        nominalValue = value;
        setWiperValue(value, 0);
        if (value == 0) {
            io_setInhibit(1);
            state_setState(hvstate, action_t.ACTIONWAITFORNOMINAL);
        }
        else {
            io_setInhibit(0);
            chargingTimer = 0;
            state_setState(hvstate_t.HVON, action_t.ACTIONCHARGING);
        }
        return 1;
    }

    internal static byte cmd_releaseShoot() {
        if (hvstate != hvstate_t.HVON || io_getHVStriker() == 0) {
            return 0;
        }
        io_setHVStriker(0);
        releaseShootTimer = 0;
        state_setState(hvstate_t.HVON, action_t.ACTIONRELEASESHOOT);
        return 1;
    }

    /// <summary>
    /// TDR mode from HV off: the TDR unit is powered and waits for capture orders.
    /// </summary>
    internal static byte cmd_tdr() {
        if (hvstate == hvstate_t.TDR) {
            state_queueState();
            return 1;
        }
        if (hvstate != hvstate_t.HVOFF) {
            return 0;
        }
        if (tdr_isNewT3060() == 0) {
            io_setDischargeStriker(1);
            io_setHVStriker(1);
        }
        if (hasBackfeedOption != 0) {
            setBackfeedEnable(0);
            setBackfeedSwitch(1);
        }
        tdr_keepOn(1);
        state_setState(hvstate_t.TDR, action_t.NONE);
        return 1;
    }

    /// <summary>
    /// A capture order (layout in tdrCapture_t); taken in TDR mode and while HV is on.
    /// </summary>
    internal static byte cmd_capture() {
        switch (hvstate) {
            case hvstate_t.TDR:
            case hvstate_t.HVREADY:
            case hvstate_t.HVON_DISCHARGED:
            case hvstate_t.HVON:
                break;
            default:
                return 0;
        }
        tdrOrder.gain = data_in.data[1];
        tdrOrder.delayTime = (byte) (data_in.data[2] >> 4);
        tdrOrder.pulseWidth = (byte) (data_in.data[2] & 0x0F);
        tdrOrder.start = (ushort) ((data_in.data[3] << 8) | data_in.data[4]);
        tdrOrder.step = data_in.data[5];
        tdrOrder.frames = (ushort) (data_in.data[6] + 1);
        tdrOrder.flags = data_in.data[7];
        tdrOrder.phase = tdr_phase_t.PHASE_NONE;
        newOrder = 1;
        orderDone = 0;
        waitForAckTdr = 0;
        tdr_keepOn(1);
        return 1;
    }

    internal static byte cmd_selftest() {
        if (hvstate != hvstate_t.HVOFF && hvstate != hvstate_t.SELFTESTDONE) {
            return 0;
        }
        if (action != action_t.NONE) {
            return 0;
        }
        selftest.moduleState = selftest_moduleState_t.ST_CheckNIBSEL;
        selftest.errorState = selftest_moduleState_t.ST_None;
        selftest.errorDetail = 0;
        state_setState(hvstate, action_t.ACTIONSELFTEST);
        sendSelftest = toSend_t.PENDING;
        return 1;
    }

    /// <summary>
    /// Motor moves are refused while the capacitor may be charged or another action runs; while
    /// the tray waits for the nominal value (the host sets the switches for its voltage then) a
    /// move is taken and the tray waits again once it is done.
    /// </summary>
    internal static byte cmd_motor(action_t move) {
        switch (hvstate) {
            case hvstate_t.SELFTESTDONE:
            case hvstate_t.HVOFF:
            case hvstate_t.HVSTARTING:
            case hvstate_t.HVCHARGING:
            case hvstate_t.HVREADY:
            case hvstate_t.HVON_DISCHARGED:
            case hvstate_t.TDR:
                break;
            default:
                return 0;
        }
        if (action != action_t.NONE && action != action_t.ACTIONWAITFORNOMINAL) {
            return 0;
        }
        lastMotorAction = move;
        switch (move) {
            case action_t.ACTIONMCSWITCHTOARM:
                motorctrl_switchToARM();
                break;
            case action_t.ACTIONMCSWITCHTODIRECT:
                motorctrl_switchToDirect();
                break;
            case action_t.ACTIONMCSWITCHTOPARALLEL:
                capBypass = 0;
                motorctrl_switchToParallel();
                break;
            case action_t.ACTIONMCSWITCHTOSERIAL:
                capBypass = 0;
                motorctrl_switchToSerial();
                break;
            case action_t.ACTIONMCSWITCHTONOCAP:
                step = 0;
                motorOnTime = 0;
                state_setStateAndFlags(state_hvState(), action_t.ACTIONMCSWITCHTONOCAP, 0, (ushort) (16 + 32 + 512));
                break;
        }
        return 1;
    }

    /// <summary>
    /// The cap bypass move, which motorctrl_getMotorDone does not drive, ends like the others.
    /// A finished move records the end switch that stopped it.
    /// </summary>
    internal static void motorNoCapDone() {
        if (action == action_t.ACTIONMCSWITCHTONOCAP) {
            motorOnTime = (byte) (motorOnTime + 1u);
            if (motorOnTime >= MOTOR_NOCAP_PASSES) {
                capBypass = 1;
                state_setStateAndFlags(state_hvState(), state_idleAction(), 512, 0);
            }
        }
        if (lastMotorAction != action_t.NONE && action == action_t.NONE) {
            switch (lastMotorAction) {
                case action_t.ACTIONMCSWITCHTOARM:
                    motorStoppedByIRQ = microswitch_t.MS_ARM;
                    break;
                case action_t.ACTIONMCSWITCHTODIRECT:
                    motorStoppedByIRQ = microswitch_t.MS_DIRECT;
                    break;
                case action_t.ACTIONMCSWITCHTOPARALLEL:
                    motorStoppedByIRQ = microswitch_t.MS_PARALLEL;
                    break;
                case action_t.ACTIONMCSWITCHTOSERIAL:
                    motorStoppedByIRQ = microswitch_t.MS_SERIAL;
                    break;
                case action_t.ACTIONMCSWITCHTONOCAP:
                    motorStoppedByIRQ = microswitch_t.MS_NOCAP;
                    break;
            }
            lastMotorAction = action_t.NONE;
        }
    }

    /// <summary>
    /// The HVPS range (1: the lower range); only while the capacitor is not charged, and like a
    /// motor move also while the tray waits for the nominal value.
    /// </summary>
    internal static byte cmd_hpdMode(byte lowerRange) {
        if (hvstate != hvstate_t.HVOFF && hvstate != hvstate_t.HVSTARTING && hvstate != hvstate_t.HVCHARGING && hvstate != hvstate_t.HVREADY
            && hvstate != hvstate_t.HVON_DISCHARGED) {
            return 0;
        }
        if (action != action_t.NONE && action != action_t.ACTIONWAITFORNOMINAL) {
            return 0;
        }
        if (lowerRange != 0) {
            hvpsctrl_switchToLowerRange();
        }
        else {
            hvpsctrl_switchToFullRange();
        }
        return 1;
    }

    /// <summary>
    /// The service commands that move the strikers by hand; only while HV is off.
    /// </summary>
    internal static byte cmd_striker(canCmd_t cmd) {
        if (hvstate != hvstate_t.HVOFF && hvstate != hvstate_t.SELFTESTDONE) {
            return 0;
        }
        switch (cmd) {
            case canCmd_t.CM_HVStrikerUp:
                io_setHVStriker(1);
                break;
            case canCmd_t.CM_HVStrikerDown:
                io_setHVStriker(0);
                break;
            case canCmd_t.CM_DischargeStrikerUp:
                io_setDischargeStriker(1);
                break;
            case canCmd_t.CM_DischargeStrikerDown:
                io_setDischargeStriker(0);
                break;
            case canCmd_t.CM_BothStrikersUp:
                io_setHVStriker(1);
                io_setDischargeStriker(1);
                break;
            case canCmd_t.CM_BothStrikersDown:
                io_setHVStriker(0);
                io_setDischargeStriker(0);
                break;
        }
        state_queueState();
        return 1;
    }

    // ---------------------------------------------------------------- HV sequence

    /// <summary>
    /// Steps of the HV states that run on their own: the supply starting and precharging, the
    /// HV-on key, the URef check, charging to the nominal value, the shot and the discharges.
    /// </summary>
    internal static void hvSequence(byte ticks) {
        if (state_actionBusy() != 0) {
            // a motor or HVPS range move finishes first
            return;
        }
        switch (hvstate) {
            case hvstate_t.HVSTARTING:
                chargingTimer = (ushort) (chargingTimer + ticks);
                if (chargingTimer >= HVPS_START_TICKS) {
                    chargingTimer = 0;
                    state_setState(hvstate_t.HVCHARGING, action_t.ACTIONCHARGING);
                }
                break;
            case hvstate_t.HVCHARGING:
                chargingTimer = (ushort) (chargingTimer + ticks);
                if (chargingTimer >= HVPS_PRECHARGE_TICKS) {
                    chargingTimer = 0;
                    state_setState(hvstate_t.HVREADY, action_t.NONE);
                }
                break;
            case hvstate_t.HVREADY:
                if (io_getSignal_HVON() != 0) {
                    ticksSinceHvOn = 0;
                    checkforUref = 1;
                    waitForHVPS = 0;
                    state_setState(hvstate_t.HVON_DISCHARGED, action_t.NONE);
                    state_reportSafety(safetycircuit_t.SC_HVON);
                    // every channel once, so that the host has the readings with HV on at once
                    for (int n = 0; n < 4; n++) {
                        readConvertersNow();
                    }
                    if (hvdata.uref != 0 && sendHvInfo == toSend_t.NOTHING) {
                        sendHvInfo = toSend_t.PENDING;
                    }
                }
                break;
            case hvstate_t.HVON_DISCHARGED:
            case hvstate_t.HVON:
                if (checkforUref != 0) {
                    ticksSinceHvOn = (byte) Math.Min(255, ticksSinceHvOn + ticks);
                    if (ticksSinceHvOn >= UREF_CHECK_TICKS) {
                        checkforUref = 0;
                        if (hvdata.uref < UREF_MIN) {
                            flags = (ushort) (flags | STATE_HVPS_UREF_FAILED);
                            state_logError(error_t.HVPS_FailedNoUref, (byte) (hvdata.uref >> 8), (byte) hvdata.uref);
                            switchHVOff();
                            break;
                        }
                    }
                }
                if (hvstate == hvstate_t.HVON) {
                    hvOnStep(ticks);
                }
                break;
            case hvstate_t.DISCHARGING_TO_OFF:
            case hvstate_t.DISCHARGING_TO_ON:
                dischargeTimer = (byte) Math.Min(255, dischargeTimer + ticks);
                byte needed = (longDischargeTime != 0) ? LONG_DISCHARGE_TICKS : DISCHARGE_TICKS;
                if (dischargeTimer < needed) {
                    break;
                }
                io_setDischargeStriker(0);
                io_setHVStriker(0);
                if (hvstate == hvstate_t.DISCHARGING_TO_OFF) {
                    io_setHVExt(0);
                    io_setHpdMode(0);
                    state_setState(hvstate_t.HVOFF, action_t.NONE);
                }
                else {
                    state_setState(hvstate_t.HVON_DISCHARGED, action_t.NONE);
                }
                break;
        }
    }

    /// <summary>
    /// goToHVOff, and for the two states it leaves alone: HV on (discharged) is already safe and
    /// goes straight to HV off; a discharge towards HV on goes on towards HV off.
    /// </summary>
    internal static void switchHVOff() {
        goToHVOff();
        switch (hvstate) {
            case hvstate_t.HVON_DISCHARGED:
                io_setHVExt(0);
                io_setDischargeStriker(0);
                io_setHVStriker(0);
                state_setState(hvstate_t.HVOFF, state_actionBusy() != 0 ? action : action_t.NONE);
                break;
            case hvstate_t.DISCHARGING_TO_ON:
                state_setState(hvstate_t.DISCHARGING_TO_OFF, action);
                break;
        }
    }

    internal static void hvOnStep(byte ticks) {
        switch (action) {
            case action_t.ACTIONCHARGING: {
                    // charged when the output reaches the share of URef the wiper sets
                    uint target = (uint) hvdata.uref * ds3501.wiper / DS3501_t.WIPER_MAX;
                    if (wiperAdjust.active == 0 && hvdata.umon + 12u >= target) {
                        state_setState(hvstate_t.HVON, action_t.ACTIONWAITFORNOMINAL);
                    }
                }
                break;
            case action_t.ACTIONRELEASESHOOT:
                releaseShootTimer = (byte) (releaseShootTimer + ticks);
                if (releaseShootTimer >= RELEASE_SHOOT_TICKS) {
                    io_setHVStriker(1);
                    releaseShootTimer = 0;
                    state_setState(hvstate_t.HVON, nominalValue != 0 ? action_t.ACTIONCHARGING : action_t.ACTIONWAITFORNOMINAL);
                }
                break;
        }
    }

    /// <summary>
    /// The part of the safety circuit that is open, in the order the circuit is wired: emergency
    /// stop, key switch, HV-off key, F-Ohm, and while HV is on the HV-on latch; SC_CLOSED when
    /// none is.
    /// </summary>
    internal static safetycircuit_t readSafetyCircuit() {
        if (io_getSignal_EXTEMERG() == 0) {
            return safetycircuit_t.SC_EXTEMERG;
        }
        if (io_getSignal_EXTKEYSW() == 0) {
            return safetycircuit_t.SC_EXTKEYSW;
        }
        if (io_getSignal_HVOFF() == 0) {
            return safetycircuit_t.SC_HVOFF;
        }
        if (io_getSignal_FOHM() == 0) {
            return safetycircuit_t.SC_FOHM;
        }
        if ((hvstate == hvstate_t.HVON || hvstate == hvstate_t.HVON_DISCHARGED) && io_getSignal_HVON() == 0) {
            return safetycircuit_t.SC_HVON;
        }
        return safetycircuit_t.SC_CLOSED;
    }

    /// <summary>
    /// The safety circuit, once the settings are taken (they report it first). Every change is
    /// reported, its closing included, so the host always knows what still keeps HV off; the
    /// HV-on report when HV ON is pressed already stands for the closed circuit with HV on. While
    /// HV is on any opening switches HV off; before that, only the emergency stop does. When the
    /// state does not change with it, the state follows the report, so that the host's last
    /// state carries the flags again.
    /// </summary>
    internal static void checkSafetyCircuit() {
        if (settingReceived == 0) {
            return;
        }
        safetycircuit_t cause = readSafetyCircuit();
        safetyCircuit = cause;
        if (cause == lastSafetyReported) {
            return;
        }
        if (cause == safetycircuit_t.SC_CLOSED && lastSafetyReported == safetycircuit_t.SC_HVON
            && (hvstate == hvstate_t.HVON || hvstate == hvstate_t.HVON_DISCHARGED)) {
            lastSafetyReported = cause;
            return;
        }
        state_reportSafety(cause);
        hvstate_t before = hvstate;
        action_t actionBefore = action;
        if (cause != safetycircuit_t.SC_CLOSED) {
            switch (hvstate) {
                case hvstate_t.HVON:
                case hvstate_t.HVON_DISCHARGED:
                    switchHVOff();
                    break;
                case hvstate_t.HVSTARTING:
                case hvstate_t.HVCHARGING:
                case hvstate_t.HVREADY:
                    if (cause == safetycircuit_t.SC_EXTEMERG) {
                        switchHVOff();
                    }
                    break;
            }
        }
        if (hvstate == before && action == actionBefore) {
            state_queueState();
        }
    }

    /// <summary>
    /// The on/off key asks the host to shut down (SI_SWITCHOFF) and waits for its CM_SwitchOff.
    /// </summary>
    internal static void checkOnOffKey() {
        byte pressed = (byte) (io_getSignal_READONOFF() != 0 ? 1 : 0);
        if (pressed != 0 && onOffPressed == 0 && switchOffState == switchOffState_t.SO_NONE) {
            switchOffState = switchOffState_t.SO_WAIT_CONFIRMATION;
            switchOffConfirmationTimeout = 0;
            sendSwitchOff = toSend_t.PENDING;
        }
        onOffPressed = pressed;
    }

    internal static void switchOff() {
        switchHVOff();
        tdr_off();
        switchOffState = switchOffState_t.SO_SWITCHING_OFF;
        state_setOffMode();
        state_queueState();
        io_switchOff();
        switchOffState = switchOffState_t.SO_OFF;
    }

    /// <summary>
    /// The backfeed input must be there three passes in a row before it counts; a change is
    /// reported with the state.
    /// </summary>
    internal static void checkBackfeed() {
        if (hasBackfeedOption == 0) {
            return;
        }
        if (io_getSignal_BACKFEED() != 0) {
            if (bfKnockKnock.knocks < bfKnockKnock_t.KNOCKS) {
                bfKnockKnock.knocks = (byte) (bfKnockKnock.knocks + 1u);
            }
        }
        else {
            bfKnockKnock.knocks = 0;
        }
        byte present = (byte) (bfKnockKnock.knocks >= bfKnockKnock_t.KNOCKS ? 1 : 0);
        if (present == bfKnockKnock.present) {
            return;
        }
        bfKnockKnock.present = present;
        backfeedCnt = (byte) (backfeedCnt + 1u);
        if (present != 0) {
            flags = (ushort) (flags | STATE_BACKFEED);
            setBackfeedSwitch(backfeedSwitchClosed);
        }
        else {
            flags = (ushort) (flags & ~STATE_BACKFEED);
        }
        state_queueState();
    }

    // ---------------------------------------------------------------- converters and wiper

    /// <summary>
    /// Every ~70 ms one channel of each MCP3424 is read, and the DS3501 temperature and supply.
    /// </summary>
    internal static unsafe void readConverters(byte ticks) {
        cnt_70ms = (byte) (cnt_70ms + ticks);
        if (cnt_70ms < 4 && hvstate != hvstate_t.HVON && hvstate != hvstate_t.HVON_DISCHARGED) {
            return;
        }
        cnt_70ms = 0;
        readConvertersNow();
    }

    internal static unsafe void readConvertersNow() {
        byte* value = stackalloc byte[3];

        ioi2c_writeToDeviceNoAddr(mcp3424_t.ADDR_HVS, (byte) (mcp3424_t.CONFIG | (mcp.hvsChannel << 5)));
        ioi2c_readFromDeviceNoAddr(mcp3424_t.ADDR_HVS, 3, value);
        ushort reading = (ushort) ((value[0] << 8) | value[1]);
        switch (mcp.hvsChannel) {
            case 0: hvdata.uref = reading; break;
            case 1: hvdata.imon = reading; break;
            case 2: hvdata.uset = reading; break;
            case 3: hvdata.umon = reading; break;
        }
        mcp.hvsChannel = (byte) ((mcp.hvsChannel + 1) & 3);
        hvpsReadCnt = (byte) (hvpsReadCnt + 1u);

        ioi2c_writeToDeviceNoAddr(mcp3424_t.ADDR_PWR, (byte) (mcp3424_t.CONFIG | (mcp.pwrChannel << 5)));
        ioi2c_readFromDeviceNoAddr(mcp3424_t.ADDR_PWR, 3, value);
        reading = (ushort) ((value[0] << 8) | value[1]);
        switch (mcp.pwrChannel) {
            case 0: lvdata.battery = reading; break;
            case 1: lvdata.external = reading; break;
            case 2: lvdata.rail12V = reading; break;
            case 3: lvdata.rail24V = reading; break;
        }
        mcp.pwrChannel = (byte) ((mcp.pwrChannel + 1) & 3);
        pwrReadCnt = (byte) (pwrReadCnt + 1u);

        nextSampleDS3501 = (byte) (nextSampleDS3501 ^ 1);
        if (nextSampleDS3501 != 0) {
            ioi2c_readFromDevice(DS3501_t.ADDR, DS3501_t.REG_TEMPERATURE, 1, value);
            lvdata.temperature = (sbyte) value[0];
        }
        else {
            ioi2c_readFromDevice(DS3501_t.ADDR, DS3501_t.REG_VOLTAGE, 1, value);
            lvdata.supply5V = value[0];
        }
        dsReadCnt = (byte) (dsReadCnt + 1u);
    }

    /// <summary>
    /// Sets the DS3501 wiper that gives the HV supply its reference: at once, or one step per
    /// loop pass so that the supply follows smoothly.
    /// </summary>
    internal static void setWiperValue(byte value, byte immediately) {
        if (value > DS3501_t.WIPER_MAX) {
            value = DS3501_t.WIPER_MAX;
        }
        wiperAdjust.target = value;
        if (immediately != 0) {
            wiperAdjust.active = 0;
            ds3501.wiper = value;
            ioi2c_writeToDevice(DS3501_t.ADDR, DS3501_t.REG_WIPER, value);
        }
        else {
            wiperAdjust.active = (byte) (ds3501.wiper != value ? 1 : 0);
        }
    }

    internal static void adjustWiper() {
        if (wiperAdjust.active == 0) {
            return;
        }
        if (ds3501.wiper < wiperAdjust.target) {
            ds3501.wiper = (byte) (ds3501.wiper + 1u);
        }
        else if (ds3501.wiper > wiperAdjust.target) {
            ds3501.wiper = (byte) (ds3501.wiper - 1u);
        }
        ioi2c_writeToDevice(DS3501_t.ADDR, DS3501_t.REG_WIPER, ds3501.wiper);
        if (ds3501.wiper == wiperAdjust.target) {
            wiperAdjust.active = 0;
        }
    }

    // ---------------------------------------------------------------- self-test

    /// <summary>
    /// One self-test step per pass; each step is reported. A step fails when the input or output
    /// it checks does not read as it should; the test then ends with ST_Error.
    /// </summary>
    internal static void selftestStep() {
        if (action != action_t.ACTIONSELFTEST) {
            return;
        }
        if (sendSelftest != toSend_t.NOTHING) {
            // one report per step
            return;
        }
        selftest_moduleState_t st = selftest.moduleState;
        byte ok = 1;
        byte detail = 0;
        switch (st) {
            case selftest_moduleState_t.ST_CheckP0:
            case selftest_moduleState_t.ST_CheckP1:
            case selftest_moduleState_t.ST_CheckP2:
            case selftest_moduleState_t.ST_CheckP3:
            case selftest_moduleState_t.ST_CheckP4:
            case selftest_moduleState_t.ST_CheckP5:
            case selftest_moduleState_t.ST_CheckP6:
            case selftest_moduleState_t.ST_CheckP7:
                outtotdr2(0, (byte) (1 << (st - selftest_moduleState_t.ST_CheckP0)));
                ok = (byte) (PORTB == (byte) (1 << (st - selftest_moduleState_t.ST_CheckP0)) ? 1 : 0);
                outtotdr2(0, 0);
                break;
            case selftest_moduleState_t.ST_CheckTdrTDR_plus12V:
                detail = (byte) (lvdata.rail12V >> 8);
                ok = (byte) (lvdata.rail12V > 5000 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckTdrTDR_plus5V:
                detail = lvdata.supply5V;
                ok = (byte) (lvdata.supply5V > 150 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckLedCHR:
                setSignal_A(sig_A_t.SIG_A_CHR);
                setSignal_K(sig_K_t.SIG_K_CHR);
                resetAllSignals();
                break;
            case selftest_moduleState_t.ST_CheckLedRDY:
                setSignal_A(sig_A_t.SIG_A_RDY);
                setSignal_K(sig_K_t.SIG_K_RDY);
                resetAllSignals();
                break;
            case selftest_moduleState_t.ST_CheckHvOnLed:
                setSignal_A(sig_A_t.SIG_A_HVON);
                setSignal_K(sig_K_t.SIG_K_HVON);
                resetAllSignals();
                break;
            case selftest_moduleState_t.ST_CheckHvOffLed:
                setSignal_A(sig_A_t.SIG_A_HVOFF);
                setSignal_K(sig_K_t.SIG_K_HVOFF);
                resetAllSignals();
                break;
            case selftest_moduleState_t.ST_CheckOnLed:
                setSignal_A(sig_A_t.SIG_A_ON);
                setSignal_K(sig_K_t.SIG_K_ON);
                resetAllSignals();
                break;
            case selftest_moduleState_t.ST_CheckFOhm:
                ok = (byte) (io_getSignal_FOHM() != 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckEmerg:
                ok = (byte) (io_getSignal_EXTEMERG() != 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckKeySW:
                ok = (byte) (io_getSignal_EXTKEYSW() != 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckHvOff:
                ok = (byte) (io_getSignal_HVOFF() != 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckHVStriker:
                io_setHVStriker(1);
                ok = (byte) (io_getHVStriker() != 0 ? 1 : 0);
                io_setHVStriker(0);
                ok = (byte) (ok != 0 && io_getHVStriker() == 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckDischargeStriker:
                io_setDischargeStriker(1);
                ok = (byte) (io_getDischargeStriker() != 0 ? 1 : 0);
                io_setDischargeStriker(0);
                ok = (byte) (ok != 0 && io_getDischargeStriker() == 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckArmSwitch:
            case selftest_moduleState_t.ST_CheckCapSwitch:
                ok = (byte) (motorctrl_moduleState() != motorctrl_moduleState_t.MODULE_ERROR ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckInhibit:
                io_setInhibit(0);
                ok = (byte) (io_getInhibit() != 0 ? 1 : 0);
                io_setInhibit(1);
                ok = (byte) (ok != 0 && io_getInhibit() == 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckHpdMode:
                io_setHpdMode(1);
                ok = (byte) (io_getHpdMode() != 0 ? 1 : 0);
                io_setHpdMode(0);
                ok = (byte) (ok != 0 && io_getHpdMode() == 0 ? 1 : 0);
                break;
            case selftest_moduleState_t.ST_CheckURef:
            case selftest_moduleState_t.ST_CheckISet:
            case selftest_moduleState_t.ST_CheckUSet:
                ok = (byte) (mcp3424.hvsOk != 0 ? 1 : 0);
                break;
        }
        if (ok == 0) {
            selftest.errorState = st;
            selftest.errorDetail = detail;
            selftest.moduleState = selftest_moduleState_t.ST_Error;
            lastSelfTestInfo = selftest;
            state_logError(error_t.SelfTestFailed, (byte) st, detail);
            state_setState(hvstate, action_t.NONE);
        }
        else if (st + 1 >= selftest_moduleState_t.ST_Success) {
            selftest.moduleState = selftest_moduleState_t.ST_Success;
            lastSelfTestInfo = selftest;
            state_setState(hvstate, action_t.NONE);
        }
        else {
            selftest.moduleState = st + 1;
        }
        sendSelftest = toSend_t.PENDING;
    }

    // ---------------------------------------------------------------- TDR capture

    /// <summary>
    /// The TDR unit's sequence: power up, set the gain, wait for the trigger if the order asks for
    /// it, shoot and capture, hand the trace to the sender; a live capture (TDR_REPORT_CHANGES)
    /// captures again after the host's acknowledge and sends only the changed part.
    /// </summary>
    internal static void tdr_run(byte ticks) {
        switch (tdrState) {
            case tdr_state_t.TS_None:
                if (newOrder != 0) {
                    tdr_keepOn(1);
                }
                break;
            case tdr_state_t.TS_SwitchedOn:
                if (tdrSwitchOnWait < 3) {
                    tdrSwitchOnWait = tdrSwitchOnWait + 1;
                    if (tdrSwitchOnWait == 3) {
                        initTdrAfterPowerUp();
                    }
                    break;
                }
                tdr_takeOrder();
                break;
            case tdr_state_t.TS_SetGain:
                if (setGainWait == 0) {
                    outtotdr2(0, tdrParams.gain);
                    outtotdr2(1, 0b0000_1001);
                    outtotdr2(1, 0b0000_0000);
                }
                setGainWait = (byte) (setGainWait + 1u);
                if (setGainWait < 2) {
                    break;
                }
                if ((tdrParams.flags & tdrCapture_t.TDR_TRIGGER) != 0) {
                    EIMSK = (byte) (EIMSK | 0b0100_0000u);
                    tdrState = tdr_state_t.TS_WaitForTrigger;
                }
                else {
                    tdrState = tdr_state_t.TS_Capture;
                }
                break;
            case tdr_state_t.TS_WaitForTrigger:
                if (newOrder != 0) {
                    tdr_takeOrder();
                    break;
                }
                // The simulated tray has no trigger interrupt wired; a shot the firmware releases
                // or a breakdown the Simulator flags stands for the trigger line.
                if (tdr_has_triggered() != 0 || action == action_t.ACTIONRELEASESHOOT || Simulator.breakdownOccurred() != 0) {
                    sendTdrTriggered = toSend_t.PENDING;
                    tdrState = tdr_state_t.TS_Triggered;
                }
                break;
            case tdr_state_t.TS_Triggered:
                tdrState = tdr_state_t.TS_Capture;
                break;
            case tdr_state_t.TS_Capture:
                tdr_capture_shoot(tdrParams.pulseWidth);
                tdrState = tdr_state_t.TS_CaptureShoot;
                break;
            case tdr_state_t.TS_CaptureShoot:
                tdr_capture_stop(tdrParams.start);
                tdr_readTrace();
                tdr_capture_done();
                tdrParamsValid = 1;
                tdrState = tdr_state_t.TS_NewTrace;
                break;
            case tdr_state_t.TS_Done:
                if (newOrder != 0) {
                    tdr_takeOrder();
                    break;
                }
                if ((tdrParams.flags & tdrCapture_t.TDR_REPORT_CHANGES) == 0 || tdrParamsValid == 0) {
                    break;
                }
                if (sendTdrStart != toSend_t.NOTHING || sendTdrFrame != toSend_t.NOTHING) {
                    break;
                }
                recaptureSlowDown = recaptureSlowDown + ticks;
                if (waitForAckTdr == 0 || recaptureSlowDown >= TDR_ACK_TIMEOUT_TICKS) {
                    tdrState = tdr_state_t.TS_ReCapture;
                }
                break;
            case tdr_state_t.TS_ReCapture:
                tdr_capture_shoot(tdrParams.pulseWidth);
                tdrState = tdr_state_t.TS_ReCaptureShoot;
                break;
            case tdr_state_t.TS_ReCaptureShoot:
                tdr_capture_stop(tdrParams.start);
                Array.Copy(tdrFrame.samples, tdrFrame.previous, tdrFrame.length);
                tdr_readTrace();
                tdr_capture_done();
                firstChange = 65535;
                for (int n = 0; n < tdrFrame.length; n++) {
                    if (tdrFrame.samples[n] != tdrFrame.previous[n]) {
                        firstChange = (ushort) n;
                        break;
                    }
                }
                recaptureSlowDown = 0;
                if (firstChange == 65535) {
                    tdrState = tdr_state_t.TS_Done;
                }
                else if (firstChange < tdrFrame_t.FRAME_BYTES) {
                    // a change in the first frame sends the whole trace again
                    tdrState = tdr_state_t.TS_NewTrace;
                }
                else {
                    tdrState = tdr_state_t.TS_ChangedTrace;
                }
                break;
            case tdr_state_t.TS_SwitchOff:
                if (newOrder != 0) {
                    // still powered: an order that comes while the unit waits to switch off (HV
                    // enabled after a TDR trace, a capture armed for the shot) is taken at once
                    tdrSwitchOnWait = 3;
                    tdrState = tdr_state_t.TS_SwitchedOn;
                    break;
                }
                tdrSwitchOffWait = tdrSwitchOffWait + 1;
                if (tdrSwitchOffWait < 220) {
                    break;
                }
                if (keepOn != 0 && hvstate == hvstate_t.TDR) {
                    tdrState = tdr_state_t.TS_SwitchedOn;
                    break;
                }
                setTdrPower(0);
                tdrState = tdr_state_t.TS_SwitchedOff;
                break;
            case tdr_state_t.TS_SwitchedOff:
                tdrState = tdr_state_t.TS_None;
                break;
        }
    }

    internal static void tdr_takeOrder() {
        if (newOrder == 0) {
            return;
        }
        newOrder = 0;
        tdrParams = tdrOrder;
        tdrParamsValid = 0;
        if (tdrParams.frames == 0 || tdrParams.frames > 256) {
            tdrParams.frames = 256;
        }
        tdr_setPhase(tdrParams.phase);
        setGainWait = 0;
        sendTdrStart = toSend_t.NOTHING;
        sendTdrFrame = toSend_t.NOTHING;
        tdrState = tdr_state_t.TS_SetGain;
    }

    /// <summary>
    /// Reads the captured samples: sample n of the order is trace sample start + n * step of the
    /// trace the Simulator holds for the order's gain and pulse width.
    /// </summary>
    internal static void tdr_readTrace() {
        if (loadParams.loaded == 0 || loadParams.gain != tdrParams.gain || loadParams.pulseWidth != tdrParams.pulseWidth) {
            Simulator.loadTrace(tdrParams.gain, tdrParams.pulseWidth);
            loadParams.loaded = 1;
            loadParams.gain = tdrParams.gain;
            loadParams.pulseWidth = tdrParams.pulseWidth;
        }
        int stride = (tdrParams.step == 0) ? 1 : tdrParams.step;
        tdrFrame.length = (ushort) (tdrParams.frames * tdrFrame_t.FRAME_BYTES);
        for (int n = 0; n < tdrFrame.length; n++) {
            int value = Simulator.getSampleValue(tdrParams.start + n * stride);
            tdrFrame.samples[n] = (byte) Math.Max(0, Math.Min(255, value));
        }
        for (int n = tdrFrame.length; n < tdrFrame_t.MAX_SAMPLES; n++) {
            tdrFrame.samples[n] = 0;
        }
    }
}
