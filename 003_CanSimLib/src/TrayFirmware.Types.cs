// Types of the tray firmware (the C headers of TrayFirmware). The numbers of the enums that travel on
// the bus (hvstate_t, action_t, safetycircuit_t, error_t, selftest_moduleState_t, pulseBoard_t,
// signal_t, canCmd_t) are the ones the operator program decodes (etray_core Const.HVState,
// Const.Action, Const.Security, Const.Error, Const.Selftest_ModuleState, Const.CaptureBoardType,
// Const.Signal, Const.CAN_CMD); keep them equal.

/// <summary>
/// HV state of the tray. The first thirteen values are sent as they are in byte 0 of a state
/// report. HVSTARTING and HVCHARGING are both reported as 4 (HV enabled), see state_wireState.
/// </summary>
internal enum hvstate_t : byte {
    STATIC = 0,
    POWEREDUP = 1,
    SELFTESTDONE = 2,
    HVOFF = 3,
    HVSTARTING = 4,
    HVREADY = 5,
    HVON_DISCHARGED = 6,
    HVON = 7,
    MALFUNCTION = 8,
    DANGER = 9,
    DISCHARGING_TO_OFF = 10,
    DISCHARGING_TO_ON = 11,
    TDR = 12,
    HVCHARGING = 13,
}

/// <summary>
/// Running action, sent in byte 1 of a state report.
/// </summary>
internal enum action_t : byte {
    NONE = 0,
    ACTIONDISCHARGE = 1,
    ACTIONDISCHARGEVIASTRIKER = 2,
    ACTIONMCSWITCHTODIRECT = 3,
    ACTIONMCSWITCHTOSERIAL = 4,
    ACTIONWAITFORNOMINAL = 5,
    ACTIONCHARGING = 6,
    ACTIONRELEASESHOOT = 7,
    ACTIONMCSWITCHTOARM = 8,
    ACTIONMCSWITCHTOPARALLEL = 9,
    ACTIONMCSWITCHTOGROUND = 10,
    ACTIONSELFTEST = 11,
    ACTIONHVPSSWITCHRANGE = 12,
    ACTIONMCSWITCHTONOCAP = 13,
}

/// <summary>
/// Which part of the safety circuit is open; SC_CLOSED when none. Sent in byte 3 of a safety
/// circuit report.
/// </summary>
internal enum safetycircuit_t : byte {
    SC_CLOSED = 0,
    SC_DISABLED = 1,
    SC_HVON = 2,
    SC_FOHM = 3,
    SC_KEYSW = 4,
    SC_EMERG = 5,
    SC_EXTKEYSW = 6,
    SC_EXTEMERG = 7,
    SC_HVOFF = 8,
    SC_CAPOVP = 9,
}

/// <summary>
/// Error numbers of an error log report (byte 3).
/// </summary>
internal enum error_t : byte {
    NoError = 0,
    CommandRefused = 1,
    DS3501Failed = 2,
    MCP3424_PWRFailed = 4,
    MCP3424_HVSFailed = 5,
    ConfigInconsistent = 6,
    ModeSwitchFailed = 13,
    /// <summary>Both end positions of one motor switch reported at once.</summary>
    DirectAndSerialPosition = 13,
    CapSwitchFailed = 14,
    SelfTestFailed = 15,
    HVPS_Overtemp = 16,
    HVPS_FailedNoUref = 12,
    PulseBoardFailedNoTrig = 17,
}

/// <summary>
/// Steps of the self-test, in the order they run; sent in bytes 1 and 2 of a self-test report.
/// </summary>
internal enum selftest_moduleState_t : byte {
    ST_None = 0,
    ST_CheckNIBSEL,
    ST_CheckENPULSE_PE5,
    ST_CheckN_EN_PG3,
    ST_CheckGAINCTRL_PE4,
    ST_CheckP0,
    ST_CheckP1,
    ST_CheckP2,
    ST_CheckP3,
    ST_CheckP4,
    ST_CheckP5,
    ST_CheckP6,
    ST_CheckP7,
    ST_CheckTdrTDR_plus12V,
    ST_CheckTdrTDR_minus5V,
    ST_CheckTdrTDR_plus5V,
    ST_CheckInputCHR,
    ST_CheckLedCHR,
    ST_CheckInputRDY,
    ST_CheckLedRDY,
    ST_CheckFOhm,
    ST_CheckEmerg,
    ST_CheckKeySW,
    ST_CheckHvOn,
    ST_CheckHvOnLed,
    ST_CheckHvOff,
    ST_CheckHvOffLed,
    ST_CheckOnLed,
    ST_CheckHVStriker,
    ST_CheckDischargeStriker,
    ST_CheckArmSwitch,
    ST_CheckCapSwitch,
    ST_CheckGroundPos,
    ST_CheckURef,
    ST_CheckInhibit,
    ST_CheckHpdMode,
    ST_CheckHvEna,
    ST_CheckISet,
    ST_CheckUSet,
    ST_Success,
    ST_Error,
}

/// <summary>
/// Self-test progress as reported: the step running, the step that failed and a detail byte.
/// </summary>
internal struct selftest_t {
    internal selftest_moduleState_t moduleState;
    internal selftest_moduleState_t errorState;
    internal byte errorDetail;
}

/// <summary>
/// Signal numbers (CAN ids) the tray sends.
/// </summary>
internal enum signal_t : ushort {
    SI_NONE = 256,
    SI_LOG = 257,
    SI_ERRORLOG = 258,
    SI_STATE = 259,
    SI_LVINFO = 260,
    SI_BOARDINFO = 261,
    SI_HVINFO = 262,
    SI_SAFETY_CIRCUIT = 263,
    SI_TDR_Block = 264,
    SI_SWITCHOFF = 265,
    SI_TDRSTART = 266,
    SI_SELFTEST = 267,
    SI_TDRTRIGGERED = 268,
}

/// <summary>
/// Command numbers (CAN ids) the tray takes from the host.
/// </summary>
internal enum canCmd_t : ushort {
    CM_HVStrikerUp = 17,
    CM_HVStrikerDown = 18,
    CM_DischargeStrikerUp = 19,
    CM_DischargeStrikerDown = 20,
    CM_SwitchToARM = 21,
    CM_SwitchToDirect = 22,
    CM_SwitchToParallel = 23,
    CM_SwitchToSerial = 24,
    CM_BackfeedSwitchOpen = 25,
    CM_BackfeedSwitchClose = 26,
    CM_BackfeedEnable = 27,
    CM_BackfeedDisable = 28,
    CM_HpdMode = 29,
    CM_SwitchToCapBypass = 30,
    CM_REQUEST_STATE = 48,
    CM_SetSettings = 49,
    CM_TDR = 50,
    CM_EnableHv = 51,
    CM_Hipot = 52,
    CM_ARM = 53,
    CM_Pinpointing = 54,
    CM_Nominal = 55,
    CM_HvOff = 56,
    CM_ReleaseShoot = 57,
    CM_Capture = 58,
    CM_ACKNOWLEDGE = 59,
    CM_TDR_ACKNOWLEDGE = 60,
    CM_CaptureAbort = 61,
    CM_SwitchOff = 62,
    CM_SurgePulse = 63,
    CM_CANAutoBaud = 64,
    CM_Boot = 144,
    CM_Aquire = 145,
    CM_Selftest = 146,
    CM_BothStrikersUp = 147,
    CM_BothStrikersDown = 148,
    CM_Burn = 152,
}

/// <summary>
/// Values of byte 1 of CM_Boot (the host's Const.BOOT).
/// </summary>
internal enum boot_t : byte {
    BT_NONE = 0,
    BT_HARD_RESET = 1,
    BT_APPLICATION_RESTART = 2,
    BT_ENABLE_BOOTLOADER = 3,
    BT_SKIP_BOOTLOADER = 4,
}

/// <summary>
/// One message waiting in the send ring.
/// </summary>
internal struct item_t {
    internal ushort id;
    internal data_t data;
}

/// <summary>
/// Ring of reports (state, error log, safety circuit) waiting to be sent; posRD and posWR of
/// TrayFirmware index it. Each entry holds the state as it was when the report was made.
/// </summary>
internal struct sendBuffer_t {
    internal const byte SIZE = 16;
    internal item_t[] items;
}

/// <summary>
/// Outputs of the A (anode) LED bank, latched from PORTB by setSignal_A.
/// </summary>
internal enum sig_A_t : byte {
    SIG_A_NONE = 0,
    SIG_A_CHR = 1,
    SIG_A_RDY = 2,
    SIG_A_HVON = 4,
    SIG_A_HVOFF = 8,
    SIG_A_ON = 16,
}

/// <summary>
/// Outputs of the K (cathode) LED bank, latched from PORTB by setSignal_K.
/// </summary>
internal enum sig_K_t : byte {
    SIG_K_NONE = 0,
    SIG_K_CHR = 1,
    SIG_K_RDY = 2,
    SIG_K_HVON = 4,
    SIG_K_HVOFF = 8,
    SIG_K_ON = 16,
}

/// <summary>
/// States of the TDR (capture) unit. The order matters: tdr_canOpenBackfeedSwitch treats every
/// state from TS_SwitchedOn through TS_SwitchOff as running.
/// </summary>
internal enum tdr_state_t : byte {
    TS_None = 0,
    TS_SwitchedOn,
    TS_SetGain,
    TS_WaitForTrigger,
    TS_WaitingForShoot,
    TS_Shooting,
    TS_Triggered,
    TS_Capture,
    TS_CaptureShoot,
    TS_ReCapture,
    TS_ReCaptureShoot,
    TS_NewTrace,
    TS_ChangedTrace,
    TS_Done,
    TS_SwitchOff,
    TS_SwitchedOff,
}

internal enum tdr_phase_t : byte {
    PHASE_NONE = 0,
    PHASE_1 = 1,
    PHASE_2 = 2,
    PHASE_3 = 3,
}

/// <summary>
/// A capture order as CM_Capture carries it (and SI_TDRSTART reports it): byte 1 gain, byte 2
/// delay (high nibble) and pulse width (low nibble), bytes 3-4 start sample (big-endian), byte 5
/// step between samples, byte 6 frames - 1, byte 7 flags (TDR_REPORT_CHANGES 1, TDR_PRETRIGGER 2,
/// TDR_TRIGGER 4, TDR_CALIBRATE 8). Byte 0 of the payload is the command id.
/// </summary>
internal struct tdrCapture_t {
    internal const byte TDR_REPORT_CHANGES = 1;
    internal const byte TDR_PRETRIGGER = 2;
    internal const byte TDR_TRIGGER = 4;
    internal const byte TDR_CALIBRATE = 8;

    internal byte gain;
    internal byte pulseWidth;
    internal byte delayTime;
    internal ushort start;
    internal byte step;
    /// <summary>Number of 8-byte frames, 1..256.</summary>
    internal ushort frames;
    internal byte flags;
    internal tdr_phase_t phase;
}

/// <summary>
/// The samples of the last capture, one byte each, as the frames carry them (8 per frame), and
/// the samples of the capture before it for the change report of a live capture.
/// </summary>
internal struct tdrFrame_t {
    internal const int FRAME_BYTES = 8;
    internal const int MAX_SAMPLES = 256 * FRAME_BYTES;
    internal byte[] samples;
    internal byte[] previous;
    internal ushort length;
}

/// <summary>
/// Pulse board type, as byte 5 of CM_SetSettings gives it (the host's Const.CaptureBoardType).
/// </summary>
internal enum pulseBoard_t : byte {
    BT_NONE = 0,
    BT_2_5kV = 1,
    BT_2_5kV_Ext = 2,
    BT_R4_4P = 3,
    BT_R4_8P = 4,
    BT_MP1 = 5,
    BT_MULTISHOT = 6,
}

/// <summary>
/// The end switch that stopped the last motor move.
/// </summary>
internal enum microswitch_t : byte {
    MS_NONE = 0,
    MS_ARM = 1,
    MS_DIRECT = 2,
    MS_PARALLEL = 3,
    MS_SERIAL = 4,
    MS_NOCAP = 5,
}

internal enum motorctrl_moduleState_t : byte {
    MODULE_IDLE = 0,
    MODULE_INITIALIZING = 1,
    MODULE_ERROR = 2,
}

internal enum hvpsctrl_moduleState_t : byte {
    HVPS_IDLE = 0,
    HVPS_SWITCHING = 1,
}

internal enum initState_t : byte {
    INIT = 0,
    SWITCHING_TO_ARM,
    SWITCHING_DOWN_TO_END,
    SWITCHING_TO_SERIAL,
    INIT_DONE,
}

/// <summary>
/// Send state of one kind of report: NOTHING (0) idle, PENDING to be sent, SENDING handed to the
/// CAN controller and waiting for sendCompleted.
/// </summary>
internal enum toSend_t : byte {
    NOTHING = 0,
    PENDING = 1,
    SENDING = 2,
}

/// <summary>
/// Gain and pulse width of the trace the Simulator has loaded; a capture with other values makes
/// it load the matching trace from the trace file.
/// </summary>
internal struct LoadParams {
    internal byte loaded;
    internal int gain;
    internal int pulseWidth;
}

/// <summary>
/// One CAN message object as the firmware's CAN library drives it: cmd CMD_TX (1) or CMD_RX (4);
/// status STATUS_NOT_COMPLETED (1) while the controller owns it, STATUS_COMPLETED (0) once sent or
/// received. mob is the CanSim slot that carries it.
/// </summary>
internal struct st_cmd_t {
    internal const byte CMD_TX = 1;
    internal const byte CMD_RX = 4;
    internal const byte STATUS_COMPLETED = 0;
    internal const byte STATUS_NOT_COMPLETED = 1;

    internal ushort handle;
    internal byte cmd;
    internal ushort id;
    internal data_t data;
    internal CanSimLib.Cmd mob;
}

/// <summary>
/// The measuring mode the host has asked for (CM_Hipot, CM_ARM, CM_Pinpointing, CM_Burn,
/// CM_SurgePulse).
/// </summary>
internal enum command_t : byte {
    CMD_NONE = 0,
    CMD_HIPOT = 1,
    CMD_ARM = 2,
    CMD_PINPOINTING = 3,
    CMD_BURN = 4,
    CMD_SURGEPULSE = 5,
}

/// <summary>
/// Eight payload bytes of a CAN message. Byte i is bits 8i..8i+7 of raw, which is how CanSim
/// carries the payload as one ulong.
/// </summary>
internal struct data_t {
    internal ulong raw;

    internal byte this[int i] {
        get { return (byte) (raw >> (8 * i)); }
        set { raw = (raw & ~(0xFFUL << (8 * i))) | ((ulong) value << (8 * i)); }
    }
}

/// <summary>
/// The command being worked on: its CAN id and payload.
/// </summary>
internal struct data_in_t {
    internal ushort id;
    internal data_t data;
}

/// <summary>
/// Last readings of the HV supply converter (MCP3424 at 216), channel 0 URef, 1 IMon, 2 USet,
/// 3 UMon, in converter counts.
/// </summary>
internal struct hvdata_t {
    internal ushort uref;
    internal ushort imon;
    internal ushort uset;
    internal ushort umon;
}

/// <summary>
/// Last readings of the low voltage side: the power converter (MCP3424 at 208), channel 0 battery,
/// 1 external supply, 2 the 12 V rail, 3 the 24 V rail; and the DS3501's temperature and supply.
/// </summary>
internal struct lvdata_t {
    internal ushort battery;
    internal ushort external;
    internal ushort rail12V;
    internal ushort rail24V;
    internal sbyte temperature;
    internal byte supply5V;
}

/// <summary>
/// Round-robin of the converter readings: the channel read next on each converter.
/// </summary>
internal struct mcp_t {
    internal byte hvsChannel;
    internal byte pwrChannel;
}

/// <summary>
/// I²C addresses and configuration of the two MCP3424 converters, and whether they answered.
/// </summary>
internal struct mcp3424_t {
    internal const byte ADDR_PWR = 208;
    internal const byte ADDR_HVS = 216;
    /// <summary>Continuous conversion, 12 bit, gain 1; bits 5-6 take the channel.</summary>
    internal const byte CONFIG = 0x10;
    internal byte pwrOk;
    internal byte hvsOk;
}

/// <summary>
/// The DS3501 potentiometer that sets the HV supply's reference: I²C address, registers, last
/// wiper value written and whether it answered.
/// </summary>
internal struct DS3501_t {
    internal const byte ADDR = 80;
    internal const byte REG_WIPER = 9;
    internal const byte REG_TEMPERATURE = 12;
    internal const byte REG_VOLTAGE = 14;
    internal const byte WIPER_MAX = 127;
    internal byte wiper;
    internal byte ok;
}

/// <summary>
/// The receive message objects armed for the host's commands.
/// </summary>
internal struct rxCtrl_t {
    internal const int COUNT = 8;
    internal st_cmd_t[] mobs;
    internal uint received;
}

/// <summary>
/// Unit configuration from CM_SetSettings: byte 1 unit type, byte 2 voltage level, byte 3 options
/// (1 Hipot, 2 Sectionalizing, 4 DualStage, 8 GroundPos, 16 Backfeed, 32 CapOverpressureSwitch),
/// byte 5 pulse board.
/// </summary>
internal struct settings_t {
    internal const byte OPT_DUALSTAGE = 4;
    internal const byte OPT_BACKFEED = 16;
    internal byte unitType;
    internal byte voltageLevel;
    internal byte options;
    internal pulseBoard_t pulseBoard;
}

/// <summary>
/// Switching the unit off: the on/off key asks the host first (SI_SWITCHOFF) and waits for its
/// CM_SwitchOff; without an answer the unit goes off after switchOffConfirmationTimeout.
/// </summary>
internal enum switchOffState_t : byte {
    SO_NONE = 0,
    SO_WAIT_CONFIRMATION = 1,
    SO_SWITCHING_OFF = 2,
    SO_OFF = 3,
}

/// <summary>
/// A wiper move in progress: the DS3501 wiper steps by one per loop pass towards target.
/// </summary>
internal struct wiperAdjust_t {
    internal byte target;
    internal byte active;
}

/// <summary>
/// Debounce of the backfeed input: it counts as present after several reads in a row, and the
/// change is reported once.
/// </summary>
internal struct bfKnockKnock_t {
    internal const byte KNOCKS = 3;
    internal byte knocks;
    internal byte present;
}
