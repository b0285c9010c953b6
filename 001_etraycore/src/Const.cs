using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core
{
    public static class Const
    {
        #region Device Constants
        /// <summary>
        /// The CAN_MARKER_* and STATE_* values are single bits, so they can be ORed into one word
        /// and tested with AND. A new flag needs an unused power of two.
        /// </summary>
        public const int CAN_MARKER_CMD = 16;

        /**
        * TDR data signal 
        */
        public const int CAN_MARKER_TDR = 1024;

        /**
        * TDR data signal of the last measurement block 
        */
        public const int CAN_MARKER_TDR_LAST_BLOCK = 256;

        /// <summary>
        /// Equals SI_NONE, the first Signal value. Signals from this value on are offset from the
        /// command range.
        /// </summary>
        public const int CAN_SI_OFFSET = 256;

        /**
        * device is in condition turned off
        */
        public const int STATE_OFF_MODE = 1;

        /**
        * arm position state
        */
        public const int STATE_ARM_POS = 2;

        /**
        * direct position state
        */
        public const int STATE_DIRECT_POS = 4;

        /**
        * ground position state
        */
        public const int STATE_GROUND_POS = 8;

        /**
        * parallel position state
        */
        public const int STATE_PAR_POS = 16;

        /**
        * serial position state - 
        */
        public const int STATE_SER_POS = 32;

        /**
        * HV striker open position state
        */
        public const int STATE_HVSTRIKER_OPEN = 64;

        /**
        * discharge striker open position state
        */
        public const int STATE_DISCHARGE_OPEN = 128;

        /**
        * backfeed state
        */
        public const int STATE_BACKFEED = 256;

        /**
        * module in no cap position
        */
        public const int STATE_NOCAP_POS = 512;

        /**
        * module is in small voltage mode
        * (maxiumum 12.5kV) - only supported by 25kV
        */
        public const int STATE_HVPS_LR = 1024;

        /**
        * module is in greater voltage mode
        * only supported by 25kV
        */
        public const int STATE_HVPS_FR = 2048;

        /// <summary>
        /// Bits 4096 and 8192 are skipped between STATE_HVPS_FR and this value. Do not reuse them
        /// without checking the device side.
        /// </summary>
        public const int STATE_HVPS_UREF_FAILED = 16384;

        public const int STATE_HVPS_UREF_OVERTEMP = 32768;

        /// <summary>
        /// Cap bypass switch in position
        /// </summary>
        public const int STATE_CAPBYPASS_POS = 65536;

        /// <summary>
        /// CAN Bus speed: full speed
        /// </summary>
        public const int STATE_CAN_FULLSPEED = 131072;

        /// <summary>
        /// Both HVPS range bits, 1024 | 2048 = 3072. AND a state word with this to test or clear
        /// the range selection as a whole.
        /// </summary>
        public const int MASK_HVPS_RANGE = (STATE_HVPS_FR | STATE_HVPS_LR);

        /// <summary>
        /// Names for bits of the state word (HardwareController.Flags, bytes 3..5 of SI_STATE) as
        /// the measuring screens use them. Each is one of the STATE_* bits above.
        /// </summary>
        public const int FLAG_ARMPOS_DIRECT = STATE_DIRECT_POS;
        public const int FLAG_ARMPOS_PARA = STATE_PAR_POS;
        public const int FLAG_ARMPOS_SER = STATE_SER_POS;
        public const int FLAG_HAS_PARALLEL = STATE_PAR_POS;
        public const int FLAG_HAS_SERIAL = STATE_SER_POS;
        public const int FLAG_HVPS_MODE_LR = STATE_HVPS_LR;
        public const int FLAG_HVPS_MODE_FR = STATE_HVPS_FR;
        public const int FLAG_DISPLAY_LOW_RANGE = STATE_HVPS_LR;
        public const int FLAG_DISPLAY_FULL_RANGE = STATE_HVPS_FR;

        /// <summary>
        /// State word bits as an enum; cast to int to test them against the flags.
        /// </summary>
        public enum Flag
        {
            ARM_DIRECT = STATE_DIRECT_POS,
            PARALLEL = STATE_PAR_POS,
            SERIAL = STATE_SER_POS,
            LOW_RANGE = STATE_HVPS_LR,
            FULL_RANGE = STATE_HVPS_FR,
            OVERTEMP = STATE_HVPS_UREF_OVERTEMP
        }

        /// <summary>
        /// State word bits the hipot test waits for after its switch commands: the arm in direct
        /// position, the capacitor in series or bypassed, the HVPS in low or full range.
        /// </summary>
        public enum Flags
        {
            HAS_RELAY_ARM = STATE_DIRECT_POS,
            HAS_CAP_SERIAL = STATE_SER_POS,
            HAS_CAP_BYPASS = STATE_CAPBYPASS_POS,
            IS_LOWSET = STATE_HVPS_LR,
            IS_FULLRANGE = STATE_HVPS_FR
        }

        /// <summary>
        /// HV side bits of the state word: the arm is direct (the board then waits for the nominal
        /// voltage) and the forced HVPS range.
        /// </summary>
        public enum HVSTATEFLAG
        {
            HFLAG_WAIT4NOMINAL = STATE_DIRECT_POS,
            HFLAG_FORCE_LOWRANGE = STATE_HVPS_LR,
            HFLAG_FORCE_FULLRANGE = STATE_HVPS_FR
        }

        /// <summary>
        /// Capacitor bits of the state word: parallel or series position.
        /// </summary>
        public enum LVSTATEFLAG
        {
            LFLAG_FORCE_PARALLEL = STATE_PAR_POS,
            LFLAG_FORCE_SERIES = STATE_SER_POS
        }

        /**
        * report changes to flags only during measurement
        */
        public const int TDR_REPORT_CHANGES = 1;

        /**
        * enable preTrigger - for getting additional measurement traces of a certain time before
        */
        public const int TDR_PRETRIGGER = 2;

        /**
        * enable trigger
        */
        public const int TDR_TRIGGER = 4;

        /**
        * TDR string parameter is used to calibrate the TDR hardware
        */
        public const int TDR_CALIBRATE = 8;

        public const int TDR_SIG_TRIGGER = 16;

        /// <summary>
        /// MultiShot cleanup is executed after capture is abort, uC goes back to IDLE.
        /// </summary>
        public const byte MULTISHOT_CAPTURE_ABORT_GO_TO_IDLE = 1;

        public const int SWITCHOFF_FLAGS_CANCEL = 1;

        public static readonly bool initialInstall = false;
        /// <summary>
        /// Stored as a hex string of an MD5 digest. Compare it against an input hashed and
        /// hex-encoded the same way through Util.
        /// </summary>
        public static readonly string defaultPassword = Util.byteArrayToHexString(Util.string2MD5("4176"));
        public static readonly string defaultCustomerPassword = Util.byteArrayToHexString(Util.string2MD5("0000"));
        public static readonly int HIPOT_HOLD_CHARGED_VOLTAGE_FOR_SECOUNDS = 10;
        /// <summary>
        /// 10,000,000 ticks per second matches the 100 ns tick unit of DateTime and TimeSpan in
        /// .NET. TICKS_PER_MILLISECOUND is the same unit divided by 1000.
        /// </summary>
        public static readonly long TICKS_PER_SECOUND = 10000000L;
        public static readonly long TICKS_PER_MILLISECOUND = 10000L;
        public static readonly string KEY_TRACES_FOR_PROCESSING = "traces.processing";
        public static readonly string KEY_MEASUREMENTS_FOR_CSV_EXPORT = "measurements.export.csv";
        /// <summary>
        /// Zero disables the zoom effect. Any other value switches it on.
        /// </summary>
        public static readonly double ZOOM_FACTOR = .0; // Use only to find effect of zoom to fallen battery voltage - 0.0 means off

        public static readonly int HIPOT_TEST_TIME_HOLD_CHARGE_DEFAULT_SECONDS = 3;

        public static readonly int MULTISHOT_DEFAULT_FAULT_TRACE_INDEX = 3;
        
        public static readonly string SW_VERSION = "3.0.12";

        public enum HVState
        {
            ST_NONE = 0,
            ST_POWERED_UP = 1,
            ST_SELFTEST_DONE = 2,
            ST_HVOFF = 3,
            ST_HVENABLED = 4,           // All drivers on
            ST_HVREADY = 5,             // MS CAP only happens when all drivers on!
            ST_HVON_DISCHARGED = 6,     // Wait for MS Cap happens here
            ST_HVON = 7,                // HVON by bomb!
            ST_MALFUNCTION = 8,
            ST_DANGER = 9,              // SC safety circuit
            ST_DISCHARGING = 10,        // new
            ST_HVON_DISCHARGING = 11,   // Discharging, after HVON
            ST_HVOFF_TDR = 12,

            /// <summary>
            /// Same value as ST_NONE: nothing reported yet. The backend simulator starts from it and
            /// answers the first state request with ST_SELFTEST_DONE.
            /// </summary>
            ST_NOTHING = ST_NONE
        };

        public enum UnitType
        {
            UN_NONE = 0,
            UN_EZRestore = 1,
            UN_EZThump = 2,
            UN_SmartThump = 3,
            UN_TDR3050 = 4,
            UN_TDR3060 = 5,
            UN_EZThump_V2 = 6,
            UN_SmartThump_V2 = 7,
            UN_MThump = 8,
            UN_EZThump_V3 = 9,

            /// <summary>
            /// TDR-only units. They have no HV module of their own; each needs its own value,
            /// because the type byte goes to the board in the settings message.
            /// </summary>
            UN_TDR100 = 10,
            UN_TDR100MK2 = 11,
            UN_TDR500 = 12,
            UN_TDR500MK2 = 13,
            UN_TDR10050 = 14,
            UN_TDR2000_2009 = 15,
            UN_TDR3050_2009 = 16
        }

        public enum Signal
        {
            /// <summary>
            /// Shares the value 145 with CAN_CMD.CM_Aquire, unlike the other signals, which start
            /// at CAN_SI_OFFSET.
            /// </summary>
            SI_Aquire = 145,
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
            SI_MULTISHOT_TX_START = 269,
            SI_MULTISHOT_FRAME = 270,
            SI_MOT_LOG = 271,
            SI_TDR_SYNCBUF = 355
        };

        public enum CAN_CMD
        {
            CAN_ID_SELECT_NODE = 0,
            CAN_ID_PROG_START = 1,
            CAN_ID_PROG_DATA = 2,
            CAN_ID_DISPLAY_DATA = 3,
            CAN_ID_START_APPLI = 4,

            CAN_ID_SELECT_MEM_PAGE = 6,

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
            CM_Hipot = 52,              // Almost like CM_Burn, closes arm only for a few ms
            CM_ARM = 53,
            CM_Pinpointing = 54,
            CM_Nominal = 55,
            CM_HvOff = 56,
            CM_ReleaseShoot = 57,

            CM_Capture = 58,            // Live Capturing
            CM_ACKNOWLEDGE = 59,
            CM_TDR_ACKNOWLEDGE = 60,
            CM_CaptureAbort = 61,       // CM_CaptureAbort and CM_SwitchOff are for Live Capturing
            CM_SwitchOff = 62,
            CM_SurgePulse = 63,
            CM_CANAutoBaud = 64,

            CM_Boot = 144,
            CM_Aquire = 145,
            CM_Selftest = 146,
            CM_BothStrikersUp = 147,
            CM_BothStrikersDown = 148,

            CM_MSCapture = 150,         // Not currently implemented for M3... use CM_TDR instead
            CM_MSCaptureAbort = 151,    // Not currently implemented for M3... use CM_CaptureAbort instead
            CM_Burn = 152,              // HVPS on, fully charged, ARM closed.

            /// <summary>
            /// Boot command (CM_Boot) under the names its callers use. Byte 1 of the payload is a
            /// BOOT value: 1 hard reset, 3 enable bootloader, 4 skip bootloader.
            /// </summary>
            CM_CommandBlock = CM_Boot,
            CAN_ID_BOOTSTATE = CM_Boot,

            /// <summary>
            /// Bootloader (ISP) frames under the names the download and verify steps use:
            /// PROG_PAGE opens a page window like PROG_START, PROG_DATA_READ reads back like
            /// DISPLAY_DATA, SELECT_MEMORY_PAGE switches the 64K bank like SELECT_MEM_PAGE.
            /// </summary>
            CAN_ID_PROG_PAGE = CAN_ID_PROG_START,
            CAN_ID_PROG_DATA_READ = CAN_ID_DISPLAY_DATA,
            CAN_ID_SELECT_MEMORY_PAGE = CAN_ID_SELECT_MEM_PAGE,

            CM_HVOff = CM_HvOff,

            /// <summary>
            /// Sets the bus speed of the board: byte 1 is 1 for full speed, 0 for nominal speed.
            /// </summary>
            CM_SET_BAUDRATE = CM_CANAutoBaud,

            /// <summary>
            /// The state frame a board sends (SI_STATE, CAN_SI_OFFSET + 3). Byte 0 carries the
            /// HVState, byte 1 the Action, bytes 3..5 the state flags.
            /// </summary>
            CM_Status = CAN_SI_OFFSET + 3
        };

        public enum CAN_MEM_PAGE_SELECTION : byte
        {
            LOWER_64K = 0,
            UPPER_64K = 1
        };

        public enum CAN_ID_SELECT_MEM_PAGE_OPTION : byte
        {
            CAN_SEL_PAGE = 2
        };

        public enum BOARD_REV_NUM : byte
        {
            BOARD_REV_NUM_UNKNOWN = 0,
            BOARD_REV_NUM_H1X = 1,
            BOARD_REV_NUM_M3 = 2,
            BOARD_REV_NUM_M4 = 3,
            BOARD_REV_NUM_M5 = 4,
            BOARD_REV_NUM_M6 = 5
        };

        public enum CaptureBoardType
        {
            PB_R3 = 1,
            PB_R3_Ext = 2,
            PB_R4_4P = 3,
            PB_R4_8P = 4,
            MP1 = 5,
            MULTISHOT = 6
        };

        public enum Error
        {
            ER_NONE = 0,
            ER_CommandRefused = 1,
            ER_DS3501Failed = 2,
            ER_MCP3424_PWRFailed = 4,
            ER_MCP3424_HVSFailed = 5,
            ER_Config_Inconsistent = 6,
            ER_Config_12VSupplyFound = 7,
            ER_Config_24VSupplyFound = 8,
            ER_Config_NoMotorDirModule = 9,
            ER_Config_NoMotorSelModule = 10,
            ER_Config_NoMotorRunModule = 11,
            ER_HVPS_FailedNoUref = 12,
            ER_ModeSwitchFailed = 13,
            ER_CapSwitchFailed = 14,
            ER_SelfTestFailed = 15,
            ER_HVPS_Overtemp = 16,
            ER_PulseBoardFailedNoTrig = 17,
            ER_Unknown = 99,

            /// <summary>
            /// Same value as ER_NONE: an error log entry that reports normal operation.
            /// </summary>
            ER_NORMAL = ER_NONE
        };

        public enum BOOT
        {
            BT_NONE = 0,
            BT_HARD_RESET = 1,
            BT_APPLICATION_RESTART = 2,
            BT_ENABLE_BOOTLOADER = 3,
            BT_SKIP_BOOTLOADER = 4
        }

        public enum Security
        {
            SC_NONE = 0,
            SC_DISABLED = 1,
            SC_HVON = 2,
            SC_FOHM = 3,
            SC_KEYSW = 4,
            SC_EMERG = 5,
            SC_EXTKEYSW = 6,
            SC_EXTEMERG = 7,
            SC_HVOFF = 8,
            SC_CAPOVP = 9,
            SC_RESERVE2 = 10,
            SC_RESERVE3 = 11,
            SC_RESERVE4 = 12,

            /// <summary>
            /// Same value as SC_NONE: the safety circuit reports no event.
            /// </summary>
            Ok = SC_NONE,
            SA_NONE = SC_NONE,
            SC_IDLE = SC_NONE,

            /// <summary>
            /// Not a value the board sends: marks a safety circuit state that is not known.
            /// </summary>
            SC_UNKNOWN = 255
        }

        /// <summary>
        /// Values follow declaration order from 0, so new entries belong at the end to keep the
        /// existing numbers.
        /// </summary>
        public enum Action
        {
            AC_NONE = 0,
            AC_DischargingCable,
            AC_DischargingCap,
            AC_SwitchingToDirect,
            AC_SwitchingToSerial,
            AC_WaitingForNominal,
            AC_ChargingUp,
            AC_ReleaseShoot,
            AC_SwitchingToARM,
            AC_SwitchingToPar,
            AC_SwitchingToGround,
            AC_Selftest,
            AC_SwitchingHVPS,
            AC_SwitchingToNoCap,

            /// <summary>
            /// Same value as AC_NONE: no action is running, so the board is idle and ready for the
            /// next command.
            /// </summary>
            AC_None = AC_NONE,
            AC_Idle = AC_NONE,
            AC_NOTHING = AC_NONE,
            AC_NotSwitched = AC_NONE,
            AC_ReadyCommand = AC_NONE,
            AC_ReadyForCommand = AC_NONE,
            AC_WaitForStart = AC_NONE,
            AC_Waiting = AC_NONE,
        }

        /// <summary>
        /// The check steps are numbered by order. ST_Success and ST_Error get their values from
        /// their position, so steps added before them renumber them.
        /// </summary>
        public enum Selftest_ModuleState
        {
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

        public enum AbortedBy
        {
            NONE = 0, TIMEOUT, SC_EMERG, SC_KEYSW, SC_HVOFF, SC_HVON, CANCEL, SC_FOHM, SC_EXTKEYSW
        }

        /// <summary>
        /// Values are implicit and follow declaration order. Append new options at the end so the
        /// existing values stay the same.
        /// </summary>
        public enum Option
        {
            NONE = 0,
            ZOOM,
            POSITION_CURSOR_ONE,
            POSITION_CURSOR_TWO,
            HOLD_TRACE,
            MOVE_CABLE_END,
            CHANGE_RATE_FACTOR,
            CHANGE_TRANSFORMER_SENSITIVITY,
            GAIN,
            PULSEWIDTH,
            DELAYTIME,
            OPEN_TRACE_MEMORY,
            STORE_CURRENT_TRACE,
            MARKER_END_SIMPLE_FUNCTION,
            MOVE_ZERO_POINT,
            MOVE_TRACE_Y,
            ENABLE_LIVECAPTURING,
            DISABLE_LIVECAPTURING,
            ENABLE_GRAPHIC_TRACEVIEW,
            ENABLE_TEXT_TRACEVIEW,
            ENABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH,
            DISABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH,
            FIND_TRANSFORMERS,
            STORE_FULLTRACE_TO_USB,
            STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH,
            LOAD_TRACE_FROM_MEMORY,
            MARKER_END_EXTENDED_FUNCTION,
            FIND_OPTGAIN_ATPOINT,
            MOVE_TRACE,
            RESET_ZERO_POINT,
            CALIBRATE_ADC_GAIN,
            CALIBRATE_ADC_OFFSET,
            SHOW_RAMP_FUNCTION,
            TDR_FILTER_SELECT,
            CABLE_END_OPTIONS,
            CABLE_FAULT_OPTIONS,
            FAULT_TRACE_SELECTION
        };

        public enum OptionType
        {
            NONE = 0,
            SIMPLE,
            EXTENDED,

            ADVANCED = EXTENDED
        };

        public enum PowerSupplyType
        {
            UNKNOWN = 0,
            V12,
            V24,

            Unknown = UNKNOWN
        }

        public static class Color
        {
            public static readonly System.Drawing.Color SignalRed = System.Drawing.Color.Red;
            public static readonly System.Drawing.Color SignalGreen = System.Drawing.Color.Green;
            public static readonly System.Drawing.Color Background = System.Drawing.Color.White;
            public static readonly System.Drawing.Color Transformer = System.Drawing.Color.Chocolate;
            public static readonly System.Drawing.Color Black = System.Drawing.Color.Black;

            /// <summary>
            /// Maps a score to a shade between white and Transformer, with the score clamped to
            /// 0..100 first so the channels stay within 0..255. Each channel is R + (255 - R) -
            /// (255 - R) * score / 100 in integer math. For Chocolate (210,105,30), score 0 gives
            /// (255,255,255), score 100 gives (210,105,30), and score 50 gives R = 210 + 45 - 22 =
            /// 233. A higher score gives a stronger colour.
            /// </summary>
            public static System.Drawing.Color TransformerColor(int score)
            {
                if (score > 100)
                    score = 100;
                if (score < 0)
                    score = 0;
                
                System.Drawing.Color tColor = Color.Transformer;

                // Integer division truncates before the addition, so a step in score can move a
                // channel by 0 or 1. The three-argument FromArgb always sets alpha to 255.
                return System.Drawing.Color.FromArgb(
                   tColor.R + (255 - tColor.R - ((255 - tColor.R) * score) / 100),
                tColor.G + (255 - tColor.G - ((255 - tColor.G) * score) / 100),
                tColor.B + (255 - tColor.B - ((255 - tColor.B) * score) / 100));
            }
        }
        public enum LocateMode
        {
            SECTIONALIZING = 0,
            LOCATE,

            /// <summary>
            /// SECTION is the sectionalizing mode; SINGLE and STANDARD are the plain locate mode.
            /// </summary>
            SECTION = SECTIONALIZING,
            SINGLE = LOCATE,
            STANDARD = LOCATE
        };
        public enum CANBaudRateLabel
        {
            NominalSpeed = 0,
            FullSpeed
        }

        public enum OperatorMode { 
            QuickStep=0, StepByStep, Expert, AllAccess, TORTEDORService 
        };

        public static class SolidBrush
        {
            public static readonly System.Drawing.SolidBrush S1 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(178, 214, 233));
            public static readonly System.Drawing.SolidBrush S2 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(16, 130, 189));
            public static readonly System.Drawing.SolidBrush S3 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, 174, 212));

            public static readonly System.Drawing.SolidBrush SignalRed = new System.Drawing.SolidBrush(Color.SignalRed);
            public static readonly System.Drawing.SolidBrush SignalGreen = new System.Drawing.SolidBrush(Color.SignalGreen);

            public static readonly System.Drawing.SolidBrush Background = new System.Drawing.SolidBrush(Color.Background);
            public static readonly System.Drawing.SolidBrush Text = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            public static readonly System.Drawing.SolidBrush TextTransformer = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            public static readonly System.Drawing.SolidBrush TextCableEnd = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
            public static readonly System.Drawing.SolidBrush TextFault = new System.Drawing.SolidBrush(Color.SignalRed);
            
            public static readonly System.Drawing.SolidBrush Cursor = new System.Drawing.SolidBrush(System.Drawing.Color.LawnGreen);
            public static readonly System.Drawing.SolidBrush Marker = new System.Drawing.SolidBrush(System.Drawing.Color.YellowGreen);
            public static readonly System.Drawing.SolidBrush CableEnd = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
            public static readonly System.Drawing.SolidBrush Zeropoint = new System.Drawing.SolidBrush(System.Drawing.Color.DarkBlue);
            public static readonly System.Drawing.SolidBrush Transformer = new System.Drawing.SolidBrush(System.Drawing.Color.Brown);
            public static readonly System.Drawing.SolidBrush ScaleText = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(200, 200, 200));
            public static readonly System.Drawing.SolidBrush CaptionText = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            public static readonly System.Drawing.SolidBrush Fault = new System.Drawing.SolidBrush(System.Drawing.Color.Red);

            public static readonly System.Drawing.SolidBrush LightGrey = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(220, 220, 220));
            public static readonly System.Drawing.SolidBrush Grey = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(200, 200, 200));
            public static readonly System.Drawing.SolidBrush Black = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
        }
        /// <summary>
        /// One step moves the trace by 3 counts. UP and DOWN are the same size with opposite signs.
        /// </summary>
        public static readonly int MOVE_TRACE_Y_COUNTS_TO_MOVE_UP = 3;
        public static readonly int MOVE_TRACE_Y_COUNTS_TO_MOVE_DOWN = -3;

        public static readonly double ST25_HVPS_LOW_RANGE_THRESHOLD_KV = 12.5;
        public static readonly double ST16V2_16_20_HVPS_LOW_RANGE_THRESHOLD_KV = 8.0;
        public static readonly double MIN_HVPS_VOLTAGE = 0.1;

        public static readonly int TdrBufferSize = 2000;

        /// <summary>
        /// Tied to the value of STATE_SER_POS rather than to a literal. Changing that state flag
        /// also changes the TDR block layout: 32 frames * 8 bytes = 256 bytes per block.
        /// </summary>
        public static readonly int TdrFramesPerBlock = Const.STATE_SER_POS;  // Current TDR board setting: 32
        public static readonly int TdrBytePerFrame = 8;
        /// <summary>
        /// Derived at type initialisation, so TdrFramesPerBlock and TdrBytePerFrame must stay
        /// declared above it. With the current values this is 256.
        /// </summary>
        public static readonly int TdrBufferBlockSize = TdrFramesPerBlock * TdrBytePerFrame;

        public static readonly double REFVOLTAGE_HIGHER_AT_BREAKDOWN_FOR_LOCATE = 1.3;
        public static readonly double REFVOLTAGE_HIGHER_AT_BREAKDOWN_FOR_PINPOINTING = 1.1;
        public static readonly bool LiveCapteringByDefaultEnabled = true;

        public static readonly double ZOOM_VALUE = 1000;
        public static readonly double MIN_VIEW_WIDTH = 30;

        public static readonly byte CURRENT_BOOST_ENABLE_ARG = 1;
        public static readonly double MINIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV = 0.1;
        public static readonly double MAXIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV = 0.8;
        /// <summary>
        /// The default is the minimum, 0.1 kV. Valid values run 0.1..0.8 in steps of 0.1 kV.
        /// </summary>
        public static readonly double DEFAULT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV = Const.MINIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV;
        public static readonly double INCREMENT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV = 0.1;

        public static readonly int MINIMUM_BURNARM_TIMEOUT_MINUTES = 1;
        public static readonly int MAXIMUM_BURNARM_TIMEOUT_MINUTES = 3;
        /// <summary>
        /// The default is the maximum, 3 minutes. Valid values run 1..3 in steps of 1.
        /// </summary>
        public static readonly int DEFAULT_BURNARM_TIMEOUT_MINUTES = Const.MAXIMUM_BURNARM_TIMEOUT_MINUTES;
        public static readonly int INCREMENT_BURNARM_TIMEOUT_MINUTES = 1;

        /// <summary>
        /// Default is no cool down. Helps with RT70 where we avoid SG after bursting.
        /// </summary>
        public static readonly int MINIMUM_BURNARM_COOLDOWN_MINUTES = 0;
        public static readonly int MAXIMUM_BURNARM_COOLDOWN_MINUTES = 5;
        /// <summary>
        /// The default is the minimum, 0 minutes, which means no cool-down. Valid values run 0..5.
        /// </summary>
        public static readonly int DEFAULT_BURNARM_COOLDOWN_MINUTES = Const.MINIMUM_BURNARM_COOLDOWN_MINUTES;
        public static readonly int BURNARM_COOLDOWN_INCREMENT_MINUTES = 1;

        /// <summary>
        /// Milliseconds: 60000 ms = 60 s.
        /// </summary>
        public static readonly int HVOFF_DISCHARGE_TIMEOUT = 60000; // 60 seconds

        /// <summary>
        /// The table is ordered by the double value, from -25 to 35 in 2.5 steps. Code that steps
        /// by index depends on this order. The uint keys are not monotonic, so do not search or
        /// sort by key.
        /// </summary>
        public static readonly List<KeyValuePair<uint, double>> Multishot_Gains = new List<KeyValuePair<uint, double>>()
        {
            new KeyValuePair<uint, double>(0x01  ,  -25  ),
            new KeyValuePair<uint, double>(0x02,  -20  ),
            new KeyValuePair<uint, double>(0x03,  -15  ),
            new KeyValuePair<uint, double>(0x06,  -10  ),
            new KeyValuePair<uint, double>(0x0A,   -5  ),
            new KeyValuePair<uint, double>(0x0E, -2.5  ),
            new KeyValuePair<uint, double>(0x12,  0    ),
            new KeyValuePair<uint, double>(0x18, 2.5   ),
            new KeyValuePair<uint, double>(0x20, 5     ),
            new KeyValuePair<uint, double>(0x86, 7.5   ),
            new KeyValuePair<uint, double>(0x88, 10    ),
            new KeyValuePair<uint, double>(0x4C, 12.5  ),
            new KeyValuePair<uint, double>(0x65, 15    ),
            new KeyValuePair<uint, double>(0x93, 17.5  ),
            new KeyValuePair<uint, double>(0x99, 20    ),
            new KeyValuePair<uint, double>(0xA2, 22.5  ),
            new KeyValuePair<uint, double>(0xAD, 25    ),
            new KeyValuePair<uint, double>(0xBC, 27.5  ),
            new KeyValuePair<uint, double>(0xD0, 30    ),
            new KeyValuePair<uint, double>(0xEB, 32.5  ),
            new KeyValuePair<uint, double>(0xFF, 35    )};

        public static readonly int MANUAL_TDR_MODE_DEFAULT_DISPLAY_DISTANCE_IN_FEET = 3000;
        /// <summary>
        /// Kept in ascending order and includes the default distance by reference, so changing
        /// MANUAL_TDR_MODE_DEFAULT_DISPLAY_DISTANCE_IN_FEET keeps the default selectable. The order
        /// only holds while that value stays between 2000 and 4000.
        /// </summary>
        public static readonly List<int> AvailableManualRangeListInFeet = new List<int>()
        {
            500,
            600,
            700,
            800,
            900,
            1000,
            2000,
            Const.MANUAL_TDR_MODE_DEFAULT_DISPLAY_DISTANCE_IN_FEET,
            4000,
            5000,
            6000,
            7000,
            8000,
            9000,
            10000,
            20000,
            30000,
            40000,
            50000
        };

        public static readonly uint MULTISHOT_GAIN_INDEX_DEFAULT = 10;
        /// <summary>
        /// Follows the table length. With the 21 entries in Multishot_Gains, the valid indices are
        /// 0..20, so this is 20. The default index 10 selects the 0x88 / 10 entry.
        /// </summary>
        public static readonly uint MULTISHOT_GAIN_INDEX_MAX = Convert.ToUInt32(Const.Multishot_Gains.Count - 1);

        /// <summary>
        /// Each entry doubles the one before, from 1.28 to 655.36. Index i matches index i in
        /// Multishot_AvailTracesByRangeIndex, so the two lists must keep the same length.
        /// </summary>
        public static readonly List<double> Multishot_HWRangeUsec = new List<double>()
        {
            1.28,
            2.56,
            5.12,
            10.24,
            20.48,
            40.96,
            81.92,
            163.84,
            327.68,
            655.36
        };

        public static readonly uint MULTISHOT_RANGE_INDEX_MIN = 0;
        /// <summary>
        /// Follows the list length. With 10 entries this is 9. The default index 2 selects 5.12.
        /// </summary>
        public static readonly uint MULTISHOT_RANGE_INDEX_MAX = Convert.ToUInt32(Const.Multishot_HWRangeUsec.Count - 1);
        public static readonly uint MULTISHOT_RANGE_INDEX_DEFAULT = 2;
        //see sigplot.cpp: result.JSON["TraceValues"]["AixVal"] = 4096 / Math.Pow(2, i_range);
        public static readonly List<uint> Multishot_AvailTracesByRangeIndex = new List<uint>()
        {
            1024,
            512,
            256,
            128,
            64,
            32,
            16,
            16,
            16,
            16
        };

        public static readonly double FeetPerMeter = 3.280839895;
        /// <summary>
        /// About 0.3048 m per ft. Kept as the exact reciprocal of FeetPerMeter, so a conversion
        /// there and back returns the start value up to rounding.
        /// </summary>
        public static readonly double MetersPerFoot = 1.0 / FeetPerMeter;

        public static readonly byte[] Delaytime_Values = new byte[16] { 7, 8, 9, 10, 11, 12, 13, 15, 20, 25, 30, 35, 40, 45, 50, 55 };
        /// <summary>
        /// Highest valid index into Delaytime_Values: 16 - 1 = 15. Min and Max are indices, not
        /// delay values.
        /// </summary>
        public static readonly byte Delaytime_Max = (byte)(Const.Delaytime_Values.Length - 1);
        public static readonly byte Delaytime_Min = (byte)0;

        public static readonly double V2_Max = 150.0;
        public static readonly double V2_Min = 10.0;
        /// <summary>
        /// One foot expressed in meters, about 0.3048, so that a step in feet covers one foot.
        /// </summary>
        public static readonly double V2_StepWitdh_Feet = Const.MetersPerFoot;
        public static readonly double V2_StepWitdh_Meter = 0.5;
        public static readonly double V2_SmallStepWitdh = 0.1;
        /// <summary>
        /// Midpoint of V2_Min..V2_Max rounded to one decimal: 10 + (150 - 10) / 2 = 80.0. V2_Min
        /// and V2_Max must be declared above it, or they read as 0 during static initialisation.
        /// </summary>
        public static readonly double V2_Default = Math.Round(Const.V2_Min + (Const.V2_Max - Const.V2_Min) / 2.0, 1);

        /// <summary>
        /// NVP is a fraction of the speed of light, so 1.0 is the upper limit.
        /// </summary>
        public static readonly double NVP_Max = 1.0;
        public static readonly double NVP_Min = 0.067;
        public static readonly double NVP_StepWidth = 0.010;
        public static readonly double NVP_SmallStepWidth = 0.001;
        public static readonly double NVP_Default = 0.531;

        public static readonly double SurgeRate_Min = 2.0;
        public static readonly double SurgeRate_Max = 15.0;
        public static readonly double SurgeRate_Step = 0.1;

        public static readonly int DutyCycleMinutes_Min = 1;
        public static readonly int DutyCycleMinutes_Max = 60;
        public static readonly int DutyCycleMinutes_Step = 1;

        /// <summary>
        /// These thresholds are mutable statics, not readonly. Any assignment at runtime changes
        /// them for all users. The threshold lists above copy BatteryLevel*SwitchOff only when the
        /// type is initialised, so a later assignment does not reach them.
        /// </summary>
        public static double BatteryDiff12V24VPSupply = 18.0;
        public static double BatteryLevel12VPSupplyWarning = 11.0;
        public static double BatteryLevel12VPSupplyWarningNoLoad = 11.7;
        public static double BatteryLevel24VPSupplyWarning = 22.0;
        public static double BatteryLevel24VPSupplyWarningNoLoad = 22.5;
        public static double BatteryLevel12VPSupplySwitchOff = 10.4;
        public static double BatteryLevel12VPSupplySwitchOffST16 = 10.8;
        public static double BatteryLevel24VPSupplySwitchOff = 21.2;
        public static double BatteryLevelHVChargingInProcent = 0.8;
        public static double BattThresholdDefaultHVPSOff = 11.5;
        public static double BattLevelMinHVPSOff = 10.0;
        public static double BattLevelMaxHVPSOff = 14.0;
        public static double BattLevelIncrementHVPSOff = 0.1;


        /// <summary>
        /// The bands are contiguous: each upper bound equals the next lower bound. The first lower
        /// bound is the 12 V switch-off level, so a change to BatteryLevel12VPSupplySwitchOff moves
        /// this band as well. The last band is open-ended through double.MaxValue.
        /// </summary>
        public static List<SignalUtils.QuantizedThreshold<BatteryChargeLevel>> Battery12VThresholds =
            new List<SignalUtils.QuantizedThreshold<BatteryChargeLevel>>()
            {
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(Const.BatteryLevel12VPSupplySwitchOff, 10.8, BatteryChargeLevel.OneQuarter),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(10.8, 11.2, BatteryChargeLevel.Half),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(11.2, 11.6, BatteryChargeLevel.ThreeQuarters),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(11.6, double.MaxValue , BatteryChargeLevel.Full)
            };

        /// <summary>
        /// Same layout as Battery12VThresholds, but it starts at the ST16 switch-off level of 10.8
        /// and every band is shifted up by 0.4 V.
        /// </summary>
        public static List<SignalUtils.QuantizedThreshold<BatteryChargeLevel>> Battery12VThresholdsST16 =
            new List<SignalUtils.QuantizedThreshold<BatteryChargeLevel>>()
            {
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(Const.BatteryLevel12VPSupplySwitchOffST16, 11.2, BatteryChargeLevel.OneQuarter),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(11.2, 11.6, BatteryChargeLevel.Half),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(11.6, 12.0, BatteryChargeLevel.ThreeQuarters),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(12.0, double.MaxValue , BatteryChargeLevel.Full)
            };

        /// <summary>
        /// Bands of 0.7 V starting from the 24 V switch-off level of 21.2. They must remain
        /// contiguous in the same way as the 12 V list.
        /// </summary>
        public static List<SignalUtils.QuantizedThreshold<BatteryChargeLevel>> Battery24VThresholds =
           new List<SignalUtils.QuantizedThreshold<BatteryChargeLevel>>()
            {
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(Const.BatteryLevel24VPSupplySwitchOff, 21.9, BatteryChargeLevel.OneQuarter),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(21.9, 22.6, BatteryChargeLevel.Half),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(22.6, 23.3, BatteryChargeLevel.ThreeQuarters),
                new SignalUtils.QuantizedThreshold<BatteryChargeLevel>(23.3, double.MaxValue , BatteryChargeLevel.Full)
            };

        /// <summary>
        /// Current Compensation in EZThump and EZRestore units is 0
        /// </summary>         
        public static double CurrentCompensation
        {
            get
            {
                if (SettingsSingleton.getInstance().UnitSettings.UnitType == UnitType.UN_MThump)
                {
                    return MThumpCurrentCompensation;
                }
                else
                {
                    return 0.0;
                }
            }
        }

       
        /// <summary>
        /// Initial M-Thump compensation value
        /// </summary>
        private const double MThumpCurrentCompensation = 50.0;
        

        /// <summary>
        /// Symmetric range -3..3 around the default of 0.
        /// </summary>
        public static readonly int TransformerSensibility_Max = 3;
        public static readonly int TransformerSensibility_Min = -3;
        public static readonly int TransformerSensibility_Default = 0;

        /// <summary>
        /// The default of 15 sits at the middle of 0..30.
        /// </summary>
        public static readonly int FaultDelaySamples_Min = 0;
        public static readonly int FaultDelaySamples_Default = 15;
        public static readonly int FaultDelaySamples_Max = 30;

        /// <summary>
        /// The default equals the minimum: 3 s, in 1 s steps up to 30.
        /// </summary>
        public static readonly int VRefIgnoreSeconds_Min = 3;
        public static readonly int VRefIgnoreSeconds_Max = 30;
        public static readonly int VrefIgnoreSeconds_Default = 3;
        public static readonly int VRefIgnoreSeconds_Increment = 1;

        /// <summary>
        /// This pair is separate from FeetPerMeter/MetersPerFoot and uses different rounding.
        /// Results from the two pairs can differ in the last digits.
        /// </summary>
        public static double MeterInFeet = 3.2808;
        public static double FeetInMeter = 0.30480370641307;

        public static readonly double TOLERANCE_VOLTAGE_FACTOR = 0.95;
        /// <summary>
        /// Pairs with TOLERANCE_VOLTAGE_FACTOR. The code does not state the unit of this number.
        /// </summary>
        public static readonly long TOLERANCE_VOLTAGE_FOR_TIME = 2000;

        public static string[] SelectableBacklightContrast = new string[] { "High", "Medium", "Low" };
        public static int[] SelectableBacklightTimeouts = new int[] { 1, 2, 5 };
        public static int[] SelectableShutdownTimeouts = new int[] { 5, 10, 20 };

        public static readonly int SECONDS_PER_MINUTE = 60;

        /// <summary>
        /// Rounded up from about 299.792 m/us. Distances computed from it read about 0.07 % high.
        /// </summary>
        public static readonly double SPEED_OF_LIGHT_METERS_PER_USEC = 300.0;  // 299.792 m/us

        public static readonly string STR_HEXFILE_BASENAME = "firmware_v";
        public static readonly string STR_HEXFILE_FILENAME_EXT = ".hex";
        public static readonly string STR_BACKUP_FILENAME_EXT = "_bak";

        public static readonly double TDR_KVALUE_MAX = 1.0;
        public static readonly double TDR_KVALUE_MIN = 0.0;
        public static readonly double TDR_KVALUE_INCREMENT = 0.1;

        public static readonly double CURSOR_COARSE_GRANULARITY = 12.0;
        public static readonly double CURSOR_FINE_GRANULARITY = 3.0;

        public static readonly int UREF_STARTUP_TIMEOUT_MS = 2600;
        public static readonly int UREF_FAULT_TIMEOUT_MS = 1400;

        /// <summary>
        /// Battery levels with a name of their own.
        /// </summary>
        public static class BatteryCharge
        {
            /// <summary>
            /// No usable battery voltage: the level cannot be told (below the lowest threshold, or
            /// the supply type is not known yet).
            /// </summary>
            public const BatteryChargeLevel BAT_NO_BATTERY = BatteryChargeLevel.Unknown;
        }

        /// <summary>
        /// Length units of Settings.MeasuringUnit under the names the callers use.
        /// </summary>
        public static class MeasuringUnitLength
        {
            public const Settings.MeasuringUnit FEET = Settings.MeasuringUnit.Feet;
        }

        /// <summary>
        /// Run modes of Settings.RunMode with a single behaviour of their own.
        /// </summary>
        public static class SingleSelection
        {
            /// <summary>
            /// The factory (development) run mode: surge rates are set directly instead of through
            /// the user limits.
            /// </summary>
            public const Settings.RunMode FACTORY = Settings.RunMode.Development;
        }

        /// <summary>
        /// TDR modes of Settings.TDRMode under the names the callers use.
        /// </summary>
        public static class TDRMode
        {
            /// <summary>
            /// The normal mode is the automatic one; only manual mode leaves the pulse width to the
            /// user.
            /// </summary>
            public const Settings.TDRMode NORMAL = Settings.TDRMode.Automatic;
        }

        /// <summary>
        /// How the locate screens show a trace. The values are the keys of the choice on
        /// LocateOptionTraceViewScreen and are stored in the settings.
        /// </summary>
        public enum TraceView
        {
            Graphic = 1,
            Text = 2
        }

        /// <summary>
        /// User levels, as values of Settings.LoggedInUserType, for features that are offered from
        /// a given level up.
        /// </summary>
        public static class Users
        {
            /// <summary>
            /// The customer's qualified electrician: the customer login.
            /// </summary>
            public const Settings.LoggedInUserType USER_LEVEL_ELECTRICIAN = Settings.LoggedInUserType.CUSTOMER;
        }

        public static class SelectableTestTimeFactory
		{
           	/// <summary>
           	/// User and Development each get their own list. Every other run mode falls back to {
           	/// 0, 1 }. Each call returns a new array, so a caller can change its copy.
           	/// </summary>
           	public static int[] createSelectableTestTimes(Settings.RunMode runmode)
           	{
	           if (runmode == Settings.RunMode.User)
	           {
	              return new int[7] { 0, 1, 2, 5, 10, 20, 30};
	           }
	           else if (Settings.RunMode.Development == runmode)
	           {
	              return new int[8] { 0, 1, 2, 5, 10, 20, 30, 35791392};
	           }
	           return new int[2] { 0, 1};
        	}		
		}
        #endregion
    }
}
