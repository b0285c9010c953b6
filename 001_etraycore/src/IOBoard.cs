/*
 * Turns the raw payload bytes of board messages into typed signal objects and builds the outgoing
 * settings payload. The static IOBoard.fromDataMessage picks a parser by signal kind, and each
 * nested class reads its values from fixed byte positions in the array. HVInfo and BoardInfo also
 * read the settings and hardware-controller singletons, so their results depend on unit
 * configuration as well as the bytes. ErrorLog and SafetyCircit first parse a State from the same
 * bytes and then reuse byte 3 for their own field. HVInfo keeps the last payload it parsed in a
 * static buffer that every instance shares.
 */
using System;
using etray_analyze;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    public  class IOBoard
    {
        /// <summary>
        /// Dispatches on the signal kind to the matching parser. Any kind not listed, including
        /// SI_TDR_Block and SI_TDR_SYNCBUF, returns null, so callers must check for null before
        /// using the result.
        /// </summary>
        public static IOBoard.Signal fromDataMessage(Const.Signal signal, byte[] data)
        {
            switch (signal)
            {
                case Const.Signal.SI_Aquire:
                    return IOBoard.Aquire.fromDataMessage(data);
                case Const.Signal.SI_BOARDINFO:
                    return IOBoard.BoardInfo.fromDataMessage(data);
                case Const.Signal.SI_ERRORLOG:
                    return IOBoard.ErrorLog.fromDataMessage(data);
                case Const.Signal.SI_HVINFO:
                    return IOBoard.HVInfo.fromDataMessage(data);
                case Const.Signal.SI_LVINFO:
                    return IOBoard.LVInfo.fromDataMessage(data);
                case Const.Signal.SI_SAFETY_CIRCUIT:
                    return IOBoard.SafetyCircit.fromDataMessage(data);
                case Const.Signal.SI_STATE:
                    return IOBoard.State.fromDataMessage(data);
                case Const.Signal.SI_SWITCHOFF:
                    return IOBoard.SwitchOff.fromDataMessage(data);
                case Const.Signal.SI_SELFTEST:
                    return IOBoard.SelftestInfo.fromDataMessage(data);
                case Const.Signal.SI_TDRSTART:
                    return IOBoard.TDRStart.fromDataMessage(data);
                case Const.Signal.SI_TDRTRIGGERED:
                    return IOBoard.TdrTriggered.fromDataMessage(data);
                case Const.Signal.SI_MOT_LOG:
                    return IOBoard.MotorLog.fromDataMessage(data);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Base for all decoded messages: it holds the signal kind and the creation time.
        /// </summary>
        public class Signal
        {
            public Signal(Const.Signal SignalTyp)
            {
                this.SignalTyp = SignalTyp;
                // The timestamp is taken when the object is built, not when the bytes arrived, in
                // DateTime ticks (100 ns units).
                this.TimeStamp = DateTime.Now.Ticks;
            }

            public Const.Signal SignalTyp { get; set; }
            public long TimeStamp { get; set; }

            public override string ToString()
            {
                return String.Format("{0} [TS: {1:0.0}]",
                    SignalTyp.ToString(), TimeStamp);
            }

            /// <summary>
            /// Ignores the payload and returns a bare signal of the given kind.
            /// </summary>
            public static IOBoard.Signal fromDataMessage(Const.Signal signal, byte[] data)
            {
                IOBoard.Signal s = new IOBoard.Signal(signal);
                return s;
            }
        }

        /// <summary>
        /// Outgoing unit configuration that toByte packs into an 8-byte payload.
        /// </summary>
        public class Settings
        {
            public Const.UnitType Unit { get; set; }
            public byte VoltageLevel { get; set; }
            public Const.CaptureBoardType PulseBoard { get; set; }
            public Boolean Hipot { get; set; }
            public Boolean Sectionalizing { get; set; }
            public Boolean DualStage { get; set; }
            public Boolean GroundPos { get; set; }
            public Boolean Backfeed { get; set; }
            public Boolean CapOverpressureSwitch { get; set; }

            /// <summary>
            /// Byte 1 is the unit type, byte 2 the voltage level, byte 3 a bit field and byte 5 the
            /// pulse board type. Bytes 0, 4, 6 and 7 stay zero. For example, Hipot and DualStage
            /// set with everything else off gives byte 3 = 1 | 4 = 0x05.
            /// </summary>
            public byte[] toByte()
            {
                byte[] data = new byte[8];
                data[1] = (byte)Unit;
                data[2] = VoltageLevel;
                data[3] = 0;
                data[3] |= (byte)(Hipot ? 1 : 0);
                data[3] |= (byte)(Sectionalizing ? 2 : 0);
                data[3] |= (byte)(DualStage ? 4 : 0);
                data[3] |= (byte)(GroundPos ? 8 : 0);
                data[3] |= (byte)(Backfeed ? 16 : 0);
                data[3] |= (byte)(CapOverpressureSwitch ? 32 : 0);
                data[4] = 0;
                data[5] = (byte)PulseBoard;
                return data;
            }
        }

        public class LVInfo : IOBoard.Signal
        {
            public LVInfo()
                : base(Const.Signal.SI_LVINFO)
            {
            }

            /// <summary>
            /// Windows CE native calls, reached only through getSingleBoardComputerTemperature
            /// after its WinCE check.
            /// </summary>
            [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
            unsafe internal static extern uint DeviceIoControlCE(
                IntPtr hDevice, // beachten Sie die binäre Kompatibilität
                uint dwIoControlCode,
                byte[] lpInBuffer,
                uint nInBufferSize,
                byte[] lpOutBuffer,
                uint nOutBufferSize,
                ref uint lpBytesReturned,
                IntPtr lpOverlapped);

            [DllImport("coredll.dll", EntryPoint = "CreateFileW", SetLastError = true)]
            unsafe public static extern IntPtr CECreateFileW(
                string lpFileName,
                uint dwDesiredAccess,
                uint dwShareMode,
                IntPtr lpSecurityAttributes,
                uint dwCreationDisposition,
                uint dwFlagsAndAttributes,
                IntPtr hTemplateFile);

            [DllImport("coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]
            unsafe public static extern uint CECloseHandle(IntPtr hObject);

            [DllImport("coredll.dll", EntryPoint = "GetLastError", SetLastError = true)]
            unsafe public static extern uint CESGetLastError();

            private const uint FILE_DEVICE_AIN = 0x00000012;

            private const uint METHOD_BUFFERED = 0;

            private const uint FILE_ANY_ACCESS = 0;

            private const uint GENERIC_READ = 0x80000000;

            private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

            private const long CREATE_NEW = 1,
                CREATE_ALWAYS = 2,
                OPEN_ALWAYS = 4;

            private const uint OPEN_EXISTING = 3;

            // Returns control code specifying device type, access and
            // request function code
            public static uint CTL_CODE(uint DeviceType, uint Function,
                uint Method, uint Access)
            {
                return ((DeviceType << 16) | (Access << 14) |
                    (Function << 2) | Method);
            }


            /// <summary>
            /// Needs at least 8 bytes. Bytes 0–1 and 3–4 are big-endian 16-bit counts, and bytes 2,
            /// 6 and 7 are single-byte counts.
            /// </summary>
            static public LVInfo fromDataMessage(byte[] data)
            {
                LVInfo lvInfo = new LVInfo();

                // The count is multiplied by 1.44375 and divided by 1000. For example, bytes
                // 0x20,0x00 give 8192, so the value is 11.8272.
                lvInfo.BattVoltage = ((data[0] << 8) | data[1]) * 1.443750023841858 / 1000.0;
                // A single byte scaled by 25.6/1000. A raw value of 195 gives 4.992.
                lvInfo.IOVoltage5V = data[2] * 25.600000381469727 / 1000.0;
                lvInfo.ExtVoltage = ((data[3] << 8) | data[4]) * 1.443750023841858 / 1000.0;
                // The byte is read as signed, so 0xF6 becomes -10 and values below zero survive
                // the conversion.
                sbyte temp = (sbyte)data[5];
                lvInfo.CtrlBdTemperature = temp;
                // The 12 V and 24 V rails share one factor. A raw value of 65 gives 65 × 0.18352 =
                // 11.9288.
                lvInfo.IOVoltage12V = data[6] * 0.18352000415325165;
                lvInfo.IOVoltage24V = data[7] * 0.18352000415325165;

                // This value comes from the local machine, not from the message bytes.
                lvInfo.SBCTemperature = getSingleBoardComputerTemperature();
                
                return lvInfo;
            }

            protected static double getSingleBoardComputerTemperature()
            {
                // On anything other than a WinCE device the temperature is reported as 0.0.
                if (!Util.isWinCEDevice())
                    return 0.0;

                double temperature_in_reading = 0.0;

                IntPtr pipcsiHandle = CECreateFileW("AIN1:", GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                uint IOCTL_AIN_GET_TEMP = CTL_CODE(FILE_DEVICE_AIN, 0x40, METHOD_BUFFERED, FILE_ANY_ACCESS);
                byte[] outBuf = new byte[5];
                uint whatever = CESGetLastError();
                CECloseHandle(pipcsiHandle);

                temperature_in_reading = System.Convert.ToDouble(outBuf[0]);
                return temperature_in_reading;
            }

            virtual public double BattVoltage { get; set; }
            public double ExtVoltage { get; set; }
            public double IOVoltage5V { get; set; }
            public double IOVoltage12V { get; set; }
            public double IOVoltage24V { get; set; }
            public double CtrlBdTemperature { get; set; }
            public double SBCTemperature { get; set; } //single board computer

            public override string ToString()
            {
                return String.Format("{0} [BV: {1:0.00} EV: {2:0.00} CTRLBD TMP: {3:0} 5V: {4:0.00} 12V: {5:0.00} 24V: {6:0.00} SBC TMP: {7:0}]",
                    SignalTyp.ToString(), BattVoltage, ExtVoltage, CtrlBdTemperature, IOVoltage5V, IOVoltage12V, IOVoltage24V, SBCTemperature);
            }
        }

        public class HVInfo : IOBoard.Signal
        {
            public HVInfo()
                : base(Const.Signal.SI_HVINFO)
            {
            }

            /// <summary>
            /// Static, so one buffer is shared by all HVInfo instances and is overwritten by each
            /// parse.
            /// </summary>
            private static byte[] rawData = new byte[8];

            /// <summary>
            /// Reads bytes 4–5 of the most recently parsed HV message, not necessarily the one this
            /// instance came from. It pads the value to five digits.
            /// </summary>
            public string RawDataString
            {
                get
                {
                    // Bytes 4–5 (the UMon count) are combined big-endian. For example, 0x01,0x02
                    // becomes "VMON RAW:00258".
                    return String.Format("VMON RAW:{0:D5}", ((uint)rawData[4] << 8) | rawData[5]);
                }
            }

            /// <summary>
            /// Decodes four big-endian 16-bit channels, each scaled by 1.44375/1000, and then
            /// derives kV and mA from the unit settings.
            /// </summary>
            static public HVInfo fromDataMessage(byte[] data)
            {
                etray_core.Settings settings = etray_core.SettingsSingleton.getInstance();
                // Copies data.Length bytes into the 8-byte static buffer, so a payload longer than
                // 8 bytes throws here before any value is set.
                Array.Copy(data, rawData, data.Length);

                HVInfo hvInfo = new HVInfo();

                hvInfo.URef = ((data[0] << 8) | data[1]) * 1.44375 / 1000.0;
                hvInfo.IMon = ((data[2] << 8) | data[3]) * 1.44375 / 1000.0;
                hvInfo.UMon = ((data[4] << 8) | data[5]) * 1.44375 / 1000.0;
                hvInfo.USet = ((data[6] << 8) | data[7]) * 1.44375 / 1000.0;

                double maxVol = settings.UnitSettings.Voltage;
                etray_core.Settings.UnitConfig ucfg = settings.UnitSettings;
                HardwareControllerFlags hwFlags = HardwareControllerSingleton.getInstance().Flags;

                // The stored offset is in hundredths. A setting of 50 adds 0.5 to kV.
                double meterOffset = settings.MeteringOffset / 100.0;

                double urefMon = hvInfo.URef;

                // kV is the unit's rated voltage times UMon/URef, plus the offset. With rated
                // voltage 10, UMon 2.0, URef 4.0 and offset 50, this gives 10 × 0.5 + 0.5 = 5.5.
                // Because the math is in doubles, a URef of zero gives infinity or NaN rather than
                // an exception.
                hvInfo.kV = (maxVol * hvInfo.UMon / urefMon) + meterOffset;

                // The current formula is chosen by unit type, voltages and dual-stage setting, so
                // the same IMon count can give different milliamps on different units.
                HVPSCurrentStrategy currentStrategry =
                    HVPSStrategyFactory.createCurrentStrategy(ucfg.UnitType, ucfg.Voltage, ucfg.HiVoltage, ucfg.DualStage);

                hvInfo.mARaw = currentStrategry.calculateMilliamps(hvInfo.URef, hvInfo.IMon, ucfg.MaxCurrentOutputMilliamps);

                // Only MThump units in burn mode get compensation: Const.CurrentCompensation is
                // subtracted and the result is clamped at zero. Every other unit reports the raw
                // value unchanged.
                if (SettingsSingleton.getInstance().UnitSettings.UnitType == Const.UnitType.UN_MThump
                    && SettingsSingleton.getInstance().UnitSettings.IsBurn)
                {
                    if (hvInfo.mARaw > Const.CurrentCompensation)
                    {
                        hvInfo.mA = hvInfo.mARaw - Const.CurrentCompensation;
                    }
                    else
                    {
                        hvInfo.mA = 0;
                    }
                }
                else
                {
                    hvInfo.mA = hvInfo.mARaw;
                }

                return hvInfo;
            }

            public double URef { get; set; }
            public double IMon { get; set; }
            public double UMon { get; set; }
            public double USet { get; set; }
            public double kV { get; set; }
            public double mA { get; set; }
            public double mARaw { get; set; }

            public override string ToString()
            {
                // Prints mARaw, not the compensated mA.
                return String.Format("UR:{0:0.000}  IM:{1:0.000}  UM:{2:0.000}  US:{3:0.000}  {4:00.000kV} {5:00.0}mA",
                    URef, IMon, UMon, USet, kV, mARaw);
            }
        }

        public class SelftestInfo : IOBoard.Signal
        {
            public SelftestInfo()
                : base(Const.Signal.SI_SELFTEST)
            {
            }

            /// <summary>
            /// Reads bytes 1–3. Byte 0 is not used.
            /// </summary>
            static public SelftestInfo fromDataMessage(byte[] data)
            {
                SelftestInfo selftestInfo = new SelftestInfo();

                selftestInfo.moduleState = (Const.Selftest_ModuleState)data[1];
                // The error state is decoded with the same enum as the module state.
                selftestInfo.errorState = (Const.Selftest_ModuleState)data[2];
                selftestInfo.errorDetail = data[3];

                return selftestInfo;
            }

            public Const.Selftest_ModuleState moduleState { get; set; }
            public Const.Selftest_ModuleState errorState { get; set; }
            public byte errorDetail { get; set; }        

            public override string ToString()
            {
                return String.Format("{0} [State: {1}, Error: {2}, Detail: {3}]",
                    SignalTyp.ToString(), moduleState, errorState, errorDetail);
            }
        }

        public class TdrTriggered : IOBoard.Signal
        {
            public TdrTriggered()
                : base(Const.Signal.SI_TDRTRIGGERED)
            {
            }

            static public TdrTriggered fromDataMessage(byte[] data)
            {
                TdrTriggered retVal = new TdrTriggered();

                return retVal;
            }

            public override string ToString()
            {
                return String.Format("{0}",
                    SignalTyp.ToString());
            }
        }

        /// <summary>
        /// Board firmware version, flag bits and control board revision. The revision is decoded
        /// from a 16-bit reading into a name.
        /// </summary>
        public class BoardInfo : IOBoard.Signal
        {
            public BoardInfo()
                : base(Const.Signal.SI_BOARDINFO)
            {
                // Maps each revision name that decodeBoardRevision can return to its numeric code.
                // It is built again for every instance.
                boardRevisionNumeric = new Dictionary<string, Const.BOARD_REV_NUM>() 
                {
                    {"H1.x", (Const.BOARD_REV_NUM)1},
                    {"M3", (Const.BOARD_REV_NUM)2},
                    {"M4", (Const.BOARD_REV_NUM)3},
                    {"M5", (Const.BOARD_REV_NUM)4},
                    {"M6", (Const.BOARD_REV_NUM)5},
                    {"Unknown", (Const.BOARD_REV_NUM)0}
                };                
            }

            public static readonly byte EXT_BOARDINFO_FLAGS_HIPOTBURN_DUALRANGE_INHIBIT = 0x01;
            private static readonly UInt16 UI16_BOARD_REV_3_MIN = 7677;
            private static readonly UInt16 UI16_BOARD_REV_3_MAX = 8181;

            private static readonly UInt16 UI16_BOARD_REV_4_MIN = 15433;
            private static readonly UInt16 UI16_BOARD_REV_4_MAX = 16441;

            private static readonly UInt16 UI16_BOARD_REV_5_MIN = 23341;
            private static readonly UInt16 UI16_BOARD_REV_5_MAX = 24854;

            private static readonly UInt16 UI16_BOARD_REV_6_MIN = 31003;
            private static readonly UInt16 UI16_BOARD_REV_6_MAX = 32767;

            /// <summary>
            /// Bytes 0–2 and 5 are stored as-is. Bytes 3–4 form a big-endian 16-bit revision
            /// reading.
            /// </summary>
            static public BoardInfo fromDataMessage(byte[] data)
            {
                BoardInfo boardInfo = new BoardInfo();

                boardInfo.SwVersion = data[0];
                boardInfo.SwRelease = data[1];
                boardInfo.Flags = data[2];
                boardInfo.ExtFlags = data[5];
                UInt16 brd_rev = (UInt16)((data[3] << 8) | data[4]);
                boardInfo.BoardRevision = decodeBoardRevision(brd_rev);                
                boardInfo.CtrlBoardRevRaw = brd_rev;

                return boardInfo;
            }

            /// <summary>
            /// Sorts the reading into bands. Anything below 7677 is H1.x, and the four inclusive
            /// bands give M3 to M6. Readings in the gaps between bands (for example 10000) or above
            /// 32767 give "Unknown". For example, 16000 falls in 15433–16441 and yields "M4".
            /// </summary>
            private static string decodeBoardRevision(UInt16 reading)
            {
                TraceMonitor.Write("Decoding board revision from code: " + reading);

                if (reading < UI16_BOARD_REV_3_MIN)
                    return "H1.x";

                if (reading >= UI16_BOARD_REV_3_MIN && reading <= UI16_BOARD_REV_3_MAX)
                    return "M3";

                if (reading >= UI16_BOARD_REV_4_MIN && reading <= UI16_BOARD_REV_4_MAX)
                    return "M4";

                if (reading >= UI16_BOARD_REV_5_MIN && reading <= UI16_BOARD_REV_5_MAX)
                    return "M5";

                if (reading >= UI16_BOARD_REV_6_MIN && reading <= UI16_BOARD_REV_6_MAX)
                    return "M6";                

                return "Unknown";
            }

            public UInt16 CtrlBoardRevRaw { get; set; }

            public byte SwVersion { get; set; }
            public byte SwRelease { get; set; }
            public byte Flags { get; set; }
            private byte ExtFlags { get; set; }

            /// <summary>
            /// Bit 0 of Flags sets isExtBRD, and bit 1 sets isExtCOM.
            /// </summary>
            public bool isExtBRD { get { return (this.Flags & 0x01) == 0x01; } }
            public bool isExtCOM { get { return (this.Flags & 0x02) == 0x02; } }
            /// <summary>
            /// True only when bit 0 of the extended flags is set and the unit decoder also reports
            /// one of the two 3 kV dual models. In every other case it is false.
            /// </summary>
            virtual public bool HipotBurnDualRangeInhibited
            {
                get
                {
                    etray_core.Settings settings = SettingsSingleton.getInstance();
                    if ((ExtFlags & EXT_BOARDINFO_FLAGS_HIPOTBURN_DUALRANGE_INHIBIT) != 0x00)
                    {
                        if (Util.UnitDecoder.isEZThumpV2_3KV_Dual() || Util.UnitDecoder.isEZThumpV3_3KV_Dual())
                        {
                            return true;
                        }                        
                    }

                    return false;
                }
            }

            public override string ToString()
            {
                return String.Format("{0} [SwRelease: {1}, SwVersion: {2}, BoardRevision: {3}, isExtBRD: {4}, isExtCOM: {5}, Flags: {6:x2}]",
                    SignalTyp.ToString(), SwRelease, SwVersion, BoardRevision, isExtBRD, isExtCOM, Flags);
            }
            virtual public string BoardRevision { get; set; }

            /// <summary>
            /// Looks up the current BoardRevision string. If the property is set to a name not in
            /// the map, the lookup throws KeyNotFoundException.
            /// </summary>
            public byte BoardRevisionNumeric { get { return (byte)boardRevisionNumeric[this.BoardRevision];} }
            private Dictionary<string, Const.BOARD_REV_NUM> boardRevisionNumeric;
        }

        public class State : IOBoard.Signal
        {
            public State()
                : base(Const.Signal.SI_STATE)
            {
            }

            /// <summary>
            /// Copies only HVState, Action and LastCommandID, so Flags and ResetReason stay 0 in
            /// the copy. ErrorLog and SafetyCircit are built through this constructor.
            /// </summary>
            public State(State state)
                : base(Const.Signal.SI_STATE)
            {
                this.HVState = state.HVState;
                this.Action = state.Action;
                this.LastCommandID = state.LastCommandID;
            }

            /// <summary>
            /// Bytes 3–5 form a 24-bit little-endian flag word. For example, 0x01,0x02,0x03 gives
            /// 0x030201. Byte 6 is the reset reason.
            /// </summary>
            static public State fromDataMessage(byte[] data)
            {
                return new State
                {
                    HVState = (Const.HVState)data[0],
                    Action = (Const.Action)data[1],
                    LastCommandID = data[2],
                    Flags = ((int)data[5] << 16) | ((int)data[4] << 8) | ((int)data[3]),
                    ResetReason = data[6]
                };
            }

            public byte ResetReason { get; set; }
            public Const.HVState HVState { get; set; }
            public Const.Action Action { get; set; }
            public byte LastCommandID { get; set; }
            public int Flags { get; set; }

            public override string ToString()
            {
                // The reset reason is only printed, in hex, once the self test has finished.
                if (HVState == Const.HVState.ST_SELFTEST_DONE)
                    return String.Format("{0} [HVState: {1}, Action: {2}, LastCommandID: {3}, Flags: {4}, Reset Reason: {5}]",
                        SignalTyp.ToString(), HVState.ToString(), this.Action.ToString(), LastCommandID, Flags, ResetReason.ToString("X")); 
                else
                    return String.Format("{0} [HVState: {1}, Action: {2}, LastCommandID: {3}, Flags: {4}]",
                        SignalTyp.ToString(), HVState.ToString(), this.Action.ToString(), LastCommandID, Flags);
            }
        }

        public class SwitchOff : IOBoard.Signal
        {
            public SwitchOff()
                : base(Const.Signal.SI_SWITCHOFF)
            {
            }

            static public SwitchOff fromDataMessage(byte[] data)
            {
                SwitchOff retVal = new SwitchOff();

                return retVal;
            }

            public override string ToString()
            {
                return String.Format("{0}",
                    SignalTyp.ToString());
            }
        }

        /// <summary>
        /// Shares the State layout but reuses byte 3, the low byte of State's flag word, as the
        /// error code.
        /// </summary>
        public class ErrorLog : IOBoard.State
        {
            public ErrorLog(State state)
                : base(state)
            {
                // The base constructor sets SI_STATE, so the kind is overwritten here.
                this.SignalTyp = Const.Signal.SI_ERRORLOG;
            }

            static public ErrorLog fromDataMessage(byte[] data)
            {
                // If any exception occurs, for example on a payload shorter than 7 bytes, the
                // exception is logged and the result is an ErrorLog with ST_DANGER and ER_Unknown.
                // A bad message is therefore reported as a dangerous state instead of being thrown
                // to the caller.
                try
                {
                    return new ErrorLog(State.fromDataMessage(data))
                    {
                        Error = (Const.Error)data[3]
                    };
                }
                catch (Exception ex)
                {
                    TraceMonitor.LogException(ex);
                    return new ErrorLog(new State() { HVState = Const.HVState.ST_DANGER })
                    {
                        Error = Const.Error.ER_Unknown
                    };
                }
            }

            public Const.Error Error { get; set; }

            public override string ToString()
            {
                return String.Format("{0} [HVState: {1}, Error: {2}, Action: {3}, LastCommandID: {4}]",
                    SignalTyp.ToString(), HVState.ToString(), Error.ToString(), this.Action.ToString(), LastCommandID);
            }
        }

        /// <summary>
        /// Holds the 8 payload bytes unchanged and decodes them only when formatting.
        /// </summary>
        public class MotorLog : IOBoard.Signal
        {
            protected byte[] _data;
            public MotorLog() : base (Const.Signal.SI_MOT_LOG)
            {
                this.SignalTyp = Const.Signal.SI_MOT_LOG;
                _data = new byte[8];
            }

            static public MotorLog fromDataMessage(byte[] data)
            {
                MotorLog retVal = new MotorLog(data);

                return retVal;
            }

            /// <summary>
            /// Copies exactly 8 bytes, so a shorter payload throws ArgumentException. Bytes beyond
            /// 8 are ignored.
            /// </summary>
            public MotorLog(byte[] data)
                : base(Const.Signal.SI_MOT_LOG)
            {
                _data = new byte[8];
                Array.Copy(data, _data, 8);
            }

            /// <summary>
            /// Returns the internal array itself, so changes a caller makes to it show up in
            /// ToString.
            /// </summary>
            public byte[] Data
            {
                get
                {
                    return _data;
                }
            }

            protected string SessionStatus
            {
                get
                {
                    // Zero is printed as "-". Any other value prints its enum name, or the bare
                    // number if the value has no name.
                    if (_data[0] == 0)
                        return "-";
                    else
                       return ((MotorSessionStatus)_data[0]).ToString();
                }
            }

            protected string IntendedDestination
            {
                get
                {
                    // Zero and any value above Direct (5) are printed as "-".
                    if (_data[1] == 0 || _data[1] > (byte)IntendedMotorDestination.Direct)
                        return "-";
                    else
                        return ((IntendedMotorDestination)_data[1]).ToString();
                }
            }
            
            public override string ToString()
            {
                // Bytes 4–5 form a big-endian 16-bit value. For example, 0x12,0x34 prints as
                // "0x1234". Bytes 6–7 are not printed.
                UInt16 timestamp = (UInt16)(_data[4] << 8);
                timestamp |= (UInt16)(_data[5]);

                return String.Format("{0} [SessionStatus: {1}, IntendedDestination: {2}, MotorFSMState: 0x{3}, StatusBits: 0x{4}, Timestamp: 0x{5}]",
                    SignalTyp.ToString(), SessionStatus, IntendedDestination, _data[2].ToString("X2"), _data[3].ToString("X2"), timestamp.ToString("X4"));
            }

            public enum IntendedMotorDestination
            {
                Parallel = 1,
                Series = 2,
                Burn = 3,
                ARM = 4,
                Direct = 5
            }
            public enum MotorSessionStatus
            {
                Start = 1,
                InProgress = 2,
                Stop = 3,
                Context = 4
            }
        }

        /// <summary>
        /// An ErrorLog type with no members of its own. It is built from an existing State and
        /// never created by the dispatcher.
        /// </summary>
        public class HardwareNotAvailable : IOBoard.ErrorLog
        {            
            public HardwareNotAvailable(State state)
                : base(state)
            {
            }
        }

        /// <summary>
        /// Same pattern as ErrorLog: a State plus byte 3 reused, here as the safety status. It has
        /// no exception handling, so a short payload throws to the caller.
        /// </summary>
        public class SafetyCircit : IOBoard.State
        {
            public SafetyCircit(State state)
                : base(state)
            {
                this.SignalTyp = Const.Signal.SI_SAFETY_CIRCUIT;
            }

            static public SafetyCircit fromDataMessage(byte[] data)
            {
                return new SafetyCircit(State.fromDataMessage(data))
                {
                    Safety = (Const.Security)data[3]
                };
            }

            public Const.Security Safety { get; set; }

            public override string ToString()
            {
                return String.Format("{0} [HVState: {1}, Safety: {2}, Action: {3}, LastCommandID: {4}]",
                    SignalTyp.ToString(), HVState.ToString(), Safety.ToString(), this.Action.ToString(), LastCommandID);
            }
        }

        public class TDRBlock : IOBoard.Signal
        {
            /// <summary>
            /// The buffer is fixed at Const.TdrBufferBlockSize when the object is created, and
            /// Buffer returns this same array, so callers fill it in place.
            /// </summary>
            private byte[] data = new byte[Const.TdrBufferBlockSize];
            public TDRBlock()
                : base(Const.Signal.SI_TDR_Block)
            {
            }

            public  byte[] Buffer
            {
                get { return this.data;  }
            }
            public int Length { get; set; }
            public int BlockAddress { get; set; }
            public bool LastBlock { get; set; }

            public override string ToString()
            {
                return String.Format("{0} [cB: {1}, bA: {2}, lB {3}]",
                    SignalTyp.ToString(), Length, BlockAddress, LastBlock);
            }
        }

        public class Aquire : IOBoard.Signal
        {
            public Aquire()
                : base(Const.Signal.SI_Aquire)
            {
            }

            static public Aquire fromDataMessage(byte[] data)
            {
                Aquire retVal = new Aquire();

                return retVal;
            }

            public override string ToString()
            {
                return String.Format("{0} []",
                    SignalTyp.ToString());
            }
        }

        public class TDRStart : IOBoard.Signal
        {
            public TDRStart()
                : base(Const.Signal.SI_TDRSTART)
            {
            }

            /// <summary>
            /// Needs at least 8 bytes. Byte 0 is not read.
            /// </summary>
            static public TDRStart fromDataMessage(byte[] data)
            {
                TDRStart retVal = new TDRStart();
                retVal.Gain = data[1];
                // Byte 2 holds two nibbles: the high one is DelayTime and the low one is
                // PulseWidth. For example, 0x3A gives DelayTime 3 and PulseWidth 10. The |= acts
                // as plain assignment because both start at zero.
                retVal.DelayTime |= (byte)((((data[2] & 0xF0) >> 4)));
                retVal.PulseWidth |= (byte)(data[2] & 0x0F);
                // Bytes 3–4 form a big-endian 16-bit start value. For example, 0x01,0x2C gives
                // 300.
                retVal.Start |= data[3] & 0xFF;
                retVal.Start = retVal.Start << 8;
                retVal.Start |= data[4] & 0xFF;
                retVal.Step = data[5];
                // The count is stored off by one, so raw 0 means one frame and 255 means 256
                // frames.
                retVal.Frames = data[6] + 1;
                retVal.Flags = data[7];

                return retVal;
            }

            public byte Gain { get; set; }
            public byte PulseWidth { get; set; }
            public byte DelayTime { get; set; }
            public int Start { get; set; }
            public byte Step { get; set; }
            public int Frames { get; set; }
            public byte Flags { get; set; }

            public override string ToString()
            {
                return String.Format("{0} [Gain: {1}, PulseWidth: {2}, DelayTime: {3}, Start: {4}, Step: {5}, Frames: {6}, Flags: {7:X2}]",
                    SignalTyp.ToString(), Gain, PulseWidth, DelayTime, Start, Step, Frames, Flags);
            }
        }

        public class TDRSyncronizedBuffer : IOBoard.Signal
        {
            public TDRSyncronizedBuffer()
                : base(Const.Signal.SI_TDR_SYNCBUF)
            {
            }

            private byte ChangedBlocks { get; set; }
            private byte StepWidth { get; set; }

            /// <summary>
            /// Unpacks ChangedBlocks into eight '+' or '-' marks, one per bit.
            /// </summary>
            public override string ToString()
            {
                byte bits = ChangedBlocks;
                byte[] cgbits = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    // Bit i goes into cgbits[7 - i], and the format prints cgbits[7] first, so the
                    // string lists bit 0 first and bit 7 last. For example, 0x01 prints as
                    // "+-------".
                    cgbits[7 - i] = (byte)(bits & 0x01);
                    bits >>= 1;
                }
                return String.Format("{0} [CB: {1}{2}{3}{4}{5}{6}{7}{8}, {9}]",
                    SignalTyp.ToString(), cgbits[7] == 1 ? '+' : '-', cgbits[6] == 1 ? '+' : '-', cgbits[5] == 1 ? '+' : '-', cgbits[4] == 1 ? '+' : '-',
                    cgbits[3] == 1 ? '+' : '-', cgbits[2] == 1 ? '+' : '-', cgbits[1] == 1 ? '+' : '-', cgbits[0] == 1 ? '+' : '-', StepWidth);
            }
        }
    }
}
