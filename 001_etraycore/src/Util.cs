using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace etray_core
{
    /// <summary>
    /// Static helpers shared by the screens, the hardware controller and the trace handling, and
    /// the holder of the small helper types nested in it (TraceData, HW, HVPS, UnitDecoder, ...).
    /// The class is split over Util.cs and one Util.&lt;Type&gt;.cs file per nested type.
    /// </summary>
    public static partial class Util
    {
        #region Storage locations

        /// <summary>
        /// Mount point of the microSD card of the device. The log and the migrated trace folder
        /// live there.
        /// </summary>
        public const string SD_CARD_ROOT = "/SDCard";

        /// <summary>
        /// Folder below the USB root that holds an update (language, fonts, resources,
        /// instructions, cable lists and the program).
        /// </summary>
        public const string USB_UPDATE_FOLDER = "EtrayUpdate";

        /// <summary>
        /// Name pattern of the stored traces in the trace folder: ETRAY_000042.trc for trace 42.
        /// The CSV exports beside it share the base name.
        /// </summary>
        public const string TRACE_FILE_PATTERN = "ETRAY_*.trc";

        /// <summary>
        /// Number of older log files rotateLogfile keeps beside the current one.
        /// </summary>
        private const int LOGFILE_GENERATIONS = 3;

        #endregion

        #region Screen scaling

        /// <summary>
        /// Scales a horizontal pixel value of the 640x480 design to the current display, using
        /// the graphic scale of the settings (1 while the display keeps the design size).
        /// </summary>
        public static int scaledWidth(int designWidth)
        {
            return (int)(designWidth * SettingsSingleton.getInstance().GraphicScale.Width);
        }

        /// <summary>
        /// Vertical counterpart of scaledWidth.
        /// </summary>
        public static int scaledHeight(int designHeight)
        {
            return (int)(designHeight * SettingsSingleton.getInstance().GraphicScale.Height);
        }

        #endregion

        #region Time

        /// <summary>
        /// True when more than the given milliseconds have passed since an event stamped with
        /// DateTime.Now.Ticks. For example an event 3.5 s ago is older than 3000 ms.
        /// </summary>
        public static bool lastEventOlderThan(long eventTicks, long milliseconds)
        {
            return (DateTime.Now.Ticks - eventTicks) > milliseconds * Const.TICKS_PER_MILLISECOUND;
        }

        /// <summary>
        /// Same test for an event stamped with Environment.TickCount masked to positive values
        /// (TickCount &amp; int.MaxValue). The mask makes the counter wrap from int.MaxValue to 0,
        /// which the elapsed time accounts for.
        /// </summary>
        public static bool lastEnvironmentTicksOlderThan(int eventTickCount, int milliseconds)
        {
            long now = Environment.TickCount & int.MaxValue;
            long elapsed = now - eventTickCount;
            if (elapsed < 0)
            {
                elapsed += (long)int.MaxValue + 1;
            }
            return elapsed > milliseconds;
        }

        /// <summary>
        /// Milliseconds left until the next thump when charging started at startTicks and a thump
        /// is expected after the given seconds; zero or negative once that time has passed.
        /// </summary>
        public static long timeInMsToNextThump(long startTicks, int seconds)
        {
            return timeInMsToNextShoot(startTicks, seconds * 1000);
        }

        /// <summary>
        /// Milliseconds left until the next shot when the last one was released at releaseTicks
        /// and shots follow every intervalMilliseconds; zero or negative once that time has
        /// passed.
        /// </summary>
        public static long timeInMsToNextShoot(long releaseTicks, int intervalMilliseconds)
        {
            long elapsedMilliseconds = (DateTime.Now.Ticks - releaseTicks) / Const.TICKS_PER_MILLISECOUND;
            return intervalMilliseconds - elapsedMilliseconds;
        }

        /// <summary>
        /// Formats a DateTime.Now.Ticks time stamp as a time of day with milliseconds, for logs.
        /// </summary>
        public static string ts2str(long ticks)
        {
            return new DateTime(ticks).ToString("HH:mm:ss.fff");
        }

        /// <summary>
        /// Builds the 24-hour time of the time-setup screen: hours 1 to 12 with "AM" or "PM"
        /// (12 AM is midnight, 12 PM noon), put into the given system time, whose date is kept.
        /// </summary>
        public static InteropServicesWrapper.SystemTime AdjustTimeForAMOrPM(int hours12, int minutes, int seconds,
            InteropServicesWrapper.SystemTime systemTime, string amPm)
        {
            int hours24 = hours12 % 12;
            if ("PM".Equals(amPm, StringComparison.OrdinalIgnoreCase))
            {
                hours24 += 12;
            }
            systemTime.Hour = (ushort)hours24;
            systemTime.Minute = (ushort)minutes;
            systemTime.Second = (ushort)seconds;
            systemTime.Milliseconds = 0;
            return systemTime;
        }

        #endregion

        #region Date and time labels

        public static RotatingLabel createHourLabel()
        {
            return createNumberLabel(1, 12, "{0:00}");
        }

        public static RotatingLabel createMinuteLabel()
        {
            return createNumberLabel(0, 59, "{0:00}");
        }

        public static RotatingLabel createSecondsLabel()
        {
            return createNumberLabel(0, 59, "{0:00}");
        }

        /// <summary>
        /// Key 0 is "AM" and key 1 "PM", as the time-setup screen expects.
        /// </summary>
        public static RotatingLabel createAmPmLabel()
        {
            List<KeyValuePair<int, string>> values = new List<KeyValuePair<int, string>>();
            values.Add(new KeyValuePair<int, string>(0, "AM"));
            values.Add(new KeyValuePair<int, string>(1, "PM"));
            return new RotatingLabel(new RingBufferDataSource(values));
        }

        public static RotatingLabel createDayLabel()
        {
            return createNumberLabel(1, 31, "{0:00}");
        }

        public static RotatingLabel createMonthLabel()
        {
            return createNumberLabel(1, 12, "{0:00}");
        }

        /// <summary>
        /// Years 2000 to 2099, the range the unit's clock can hold.
        /// </summary>
        public static RotatingLabel createYearLabel()
        {
            return createNumberLabel(2000, 2099, "{0:0000}");
        }

        /// <summary>
        /// A wrapping label whose keys are the numbers themselves, so a screen can select a value
        /// with setCurrentKey(number).
        /// </summary>
        private static RotatingLabel createNumberLabel(int first, int last, string format)
        {
            List<KeyValuePair<int, string>> values = new List<KeyValuePair<int, string>>();
            for (int i = first; i <= last; i++)
            {
                values.Add(new KeyValuePair<int, string>(i, string.Format(format, i)));
            }
            return new RotatingLabel(new RingBufferDataSource(values));
        }

        #endregion

        #region Passwords

        /// <summary>
        /// MD5 digest of the UTF-8 text; stored passwords are kept as this digest.
        /// </summary>
        public static byte[] string2MD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            }
        }

        /// <summary>
        /// Two lower-case hex digits per byte, e.g. {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string byteArrayToHexString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        #endregion

        #region Operating system and storage

        /// <summary>
        /// True when running on the Windows CE board of the unit.
        /// </summary>
        public static bool isWinCEDevice()
        {
            return Environment.OSVersion.Platform == PlatformID.WinCE;
        }

        /// <summary>
        /// Kernel version of Windows CE as major * 100 + minor, e.g. 207 for 2.07; 0 on any
        /// other system.
        /// </summary>
        public static int getWinCEKernelVersionMajorMinor()
        {
            if (!isWinCEDevice())
            {
                return 0;
            }
            Version v = Environment.OSVersion.Version;
            return v.Major * 100 + v.Minor;
        }

        public static DirectoryInfo getMicroSDCardRoot()
        {
            return new DirectoryInfo(SD_CARD_ROOT);
        }

        public static bool isSDCardAvailable()
        {
            try
            {
                return Directory.Exists(SD_CARD_ROOT);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Root folder of the plugged-in USB stick, or null when there is none. Windows CE mounts
        /// every storage device as a temporary folder in the file system root (the microSD card
        /// as \SDCard, which is skipped); elsewhere the first ready removable drive is taken, and
        /// without one a folder named USB beside the program stands in for the stick while it
        /// exists.
        /// </summary>
        public static DirectoryInfo getUsbRoot()
        {
            try
            {
                if (isWinCEDevice())
                {
                    DirectoryInfo root = new DirectoryInfo("\\");
                    foreach (DirectoryInfo di in root.GetDirectories())
                    {
                        if ((di.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary
                            && !string.Equals("\\" + di.Name, SD_CARD_ROOT.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase))
                        {
                            return di;
                        }
                    }
                    return null;
                }

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Removable && drive.IsReady)
                    {
                        return drive.RootDirectory;
                    }
                }
                DirectoryInfo usbFolder = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USB"));
                if (usbFolder.Exists)
                {
                    return usbFolder;
                }
            }
            catch (Exception ex)
            {
                TraceMonitor.Debug("getUsbRoot: " + ex.Message);
            }
            return null;
        }

        public static bool isUsbAvailable()
        {
            DirectoryInfo usbRoot = getUsbRoot();
            return usbRoot != null && usbRoot.Exists;
        }

        /// <summary>
        /// The update folder on the USB stick; check Exists before use. Without a stick the path
        /// points below the current folder and does not exist.
        /// </summary>
        public static DirectoryInfo getUsbUpdateRoot()
        {
            DirectoryInfo usbRoot = getUsbRoot();
            string root = usbRoot != null ? usbRoot.FullName : Path.GetFullPath(".");
            return new DirectoryInfo(Path.Combine(root, USB_UPDATE_FOLDER));
        }

        /// <summary>
        /// Keeps LOGFILE_GENERATIONS older copies of a log file (name.1 newest, dropping the
        /// oldest) and moves the current file to name.1, so logging starts a fresh file.
        /// </summary>
        public static void rotateLogfile(string logfile)
        {
            string oldest = string.Format("{0}.{1}", logfile, LOGFILE_GENERATIONS);
            if (File.Exists(oldest))
            {
                File.Delete(oldest);
            }
            for (int i = LOGFILE_GENERATIONS - 1; i >= 1; i--)
            {
                string from = string.Format("{0}.{1}", logfile, i);
                if (File.Exists(from))
                {
                    File.Move(from, string.Format("{0}.{1}", logfile, i + 1));
                }
            }
            if (File.Exists(logfile))
            {
                File.Move(logfile, logfile + ".1");
            }
        }

        /// <summary>
        /// Deletes the firmware hex files in the firmware folder except the one with the given
        /// full name; an empty name deletes them all. Files that cannot be deleted are logged.
        /// </summary>
        public static void deleteHexFilesExcept(string keepFullName)
        {
            DirectoryInfo dir = new DirectoryInfo(SettingsSingleton.getInstance().FirmwarePath);
            if (!dir.Exists)
            {
                return;
            }
            string keep = string.IsNullOrEmpty(keepFullName) ? null : Path.GetFullPath(keepFullName);
            foreach (FileInfo fi in dir.GetFiles(Const.STR_HEXFILE_BASENAME + "*.*" + Const.STR_HEXFILE_FILENAME_EXT))
            {
                if (keep != null && string.Equals(Path.GetFullPath(fi.FullName), keep, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    fi.Delete();
                }
                catch (Exception ex)
                {
                    TraceMonitor.Debug("deleteHexFilesExcept: cannot delete " + fi.Name + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes a trace as seen by the analyzer into the "debug" folder below the trace folder,
        /// one sample per line, named after the prefix and the time, e.g.
        /// ICE_20240131_101500_123.csv.
        /// </summary>
        public static void saveTraceForDebug(int[] trace, string prefix)
        {
            if (trace == null)
            {
                return;
            }
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(SettingsSingleton.getInstance().TracePath, "debug"));
                if (!dir.Exists)
                {
                    dir.Create();
                }
                string file = Path.Combine(dir.FullName, string.Format("{0}{1:yyyyMMdd_HHmmss_fff}.csv", prefix, DateTime.Now));
                using (StreamWriter sw = new StreamWriter(file, false, Encoding.ASCII))
                {
                    foreach (int sample in trace)
                    {
                        sw.WriteLine(sample);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMonitor.WriteExeption(ex);
            }
        }

        #endregion

        #region Instruction files and cable lists

        /// <summary>
        /// The instruction files of the instructions folder: key is the unit name the file
        /// declares (the file name when it declares none), value the file name.
        /// </summary>
        public static Dictionary<string, string> getAvailableInstructionFiles()
        {
            Dictionary<string, string> files = new Dictionary<string, string>();
            DirectoryInfo dir = new DirectoryInfo(SettingsSingleton.getInstance().InstructionsPath);
            if (!dir.Exists)
            {
                return files;
            }
            InstructionFileReader reader = new InstructionFileReader();
            foreach (FileInfo fi in dir.GetFiles("*.xml"))
            {
                string name = null;
                try
                {
                    Instructon instruction = reader.parse(fi.Name, true);
                    if (instruction != null)
                    {
                        name = instruction.UnitName;
                    }
                }
                catch (Exception ex)
                {
                    TraceMonitor.Debug("getAvailableInstructionFiles: " + fi.Name + ": " + ex.Message);
                    continue;
                }
                if (string.IsNullOrEmpty(name))
                {
                    name = Path.GetFileNameWithoutExtension(fi.Name);
                }
                if (files.ContainsKey(name))
                {
                    name = string.Format("{0} ({1})", name, fi.Name);
                }
                files.Add(name, fi.Name);
            }
            return files;
        }

        /// <summary>
        /// The readable cable list files of a folder, or null when there is none. A missing
        /// folder throws DirectoryNotFoundException, which the import screen reports.
        /// </summary>
        public static List<CableListInfo> readAvailableCableLists(DirectoryInfo directory)
        {
            List<CableListInfo> result = new List<CableListInfo>();
            CableListFileReader reader = new CableListFileReader();
            foreach (FileInfo fi in directory.GetFiles("*.xml"))
            {
                CableList cableList = null;
                try
                {
                    cableList = reader.readCableList(fi);
                }
                catch (Exception ex)
                {
                    TraceMonitor.Debug("readAvailableCableLists: " + fi.Name + ": " + ex.Message);
                }
                if (cableList == null)
                {
                    continue;
                }
                result.Add(new CableListInfo(fi, cableList.Name));
            }
            return result.Count > 0 ? result : null;
        }

        #endregion

        #region Stored traces

        /// <summary>
        /// All traces in the trace folder whose header can be read, in file name order.
        /// </summary>
        public static List<TraceInfo> readAvailableTraceInformations()
        {
            List<TraceInfo> traces = new List<TraceInfo>();
            DirectoryInfo dir = new DirectoryInfo(SettingsSingleton.getInstance().TracePath);
            if (!dir.Exists)
            {
                return traces;
            }
            FileInfo[] files = dir.GetFiles(TRACE_FILE_PATTERN);
            Array.Sort(files, delegate(FileInfo a, FileInfo b) { return string.CompareOrdinal(a.Name, b.Name); });
            foreach (FileInfo fi in files)
            {
                TraceInfo ti = readTraceInfo(fi);
                if (ti != null)
                {
                    traces.Add(ti);
                }
            }
            return traces;
        }

        /// <summary>
        /// The stored traces grouped by day, keyed "MM/dd/yyyy" as the trace screens look them
        /// up; each day's list is newest first.
        /// </summary>
        public static Dictionary<string, List<TraceInfo>> readAvailableTraceInformationsByDate()
        {
            Dictionary<string, List<TraceInfo>> byDate = new Dictionary<string, List<TraceInfo>>();
            foreach (TraceInfo ti in readAvailableTraceInformations())
            {
                string key = string.Format("{0:MM}/{0:dd}/{0:yyyy}", ti.DateTime);
                List<TraceInfo> day;
                if (!byDate.TryGetValue(key, out day))
                {
                    day = new List<TraceInfo>();
                    byDate.Add(key, day);
                }
                day.Add(ti);
            }
            foreach (List<TraceInfo> day in byDate.Values)
            {
                day.Sort(delegate(TraceInfo a, TraceInfo b) { return DateTime.Compare(b.DateTime, a.DateTime); });
            }
            return byDate;
        }

        public static bool isOneOrMoreTracesAvailable()
        {
            DirectoryInfo dir = new DirectoryInfo(SettingsSingleton.getInstance().TracePath);
            return dir.Exists && dir.GetFiles(TRACE_FILE_PATTERN).Length > 0;
        }

        /// <summary>
        /// Reads the header of a stored trace; null when the file is not a readable trace.
        /// </summary>
        public static TraceInfo readTraceInfo(FileInfo traceFile)
        {
            try
            {
                return TraceContainerWriter.readHeader(traceFile);
            }
            catch (Exception ex)
            {
                TraceMonitor.Debug("readTraceInfo: " + traceFile.FullName + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads the traces and the plotter setup of a stored trace into its TraceInfo.
        /// </summary>
        public static void readTraceData(TraceInfo traceInfo)
        {
            TraceContainerWriter.readData(traceInfo);
        }

        /// <summary>
        /// Deletes a stored trace together with its CSV exports; false when the trace file could
        /// not be deleted.
        /// </summary>
        public static bool removeTrace(TraceInfo traceInfo)
        {
            if (traceInfo == null || traceInfo.File == null)
            {
                return false;
            }
            try
            {
                TraceInfoAdapter adapter = new TraceInfoAdapter();
                foreach (FileInfo export in new FileInfo[] { adapter.convertToTraceCSVFileInfo(traceInfo), adapter.convertToGZippedTraceCSVFileInfo(traceInfo) })
                {
                    if (export.Exists)
                    {
                        export.Delete();
                    }
                }
                traceInfo.File.Refresh();
                if (traceInfo.File.Exists)
                {
                    traceInfo.File.Delete();
                }
                traceInfo.File.Refresh();
                return !traceInfo.File.Exists;
            }
            catch (Exception ex)
            {
                TraceMonitor.WriteExeption(ex);
                return false;
            }
        }

        /// <summary>
        /// Orders traces by id, oldest first.
        /// </summary>
        public static int CompareTraceInfoById(TraceInfo a, TraceInfo b)
        {
            return a.TraceId.CompareTo(b.TraceId);
        }

        #endregion

        #region Settings screens

        /// <summary>
        /// True when the hipot screen left measurements behind and a USB stick is plugged in to
        /// export them to.
        /// </summary>
        public static bool isCsvToUSBExportPossible(ScreenKeyValueMap statePersistence)
        {
            if (statePersistence == null || !statePersistence.ContainsKey(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT))
            {
                return false;
            }
            DataContainer measurements = statePersistence.Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT) as DataContainer;
            return measurements != null && measurements.getSize() > 0 && isUsbAvailable();
        }

        /// <summary>
        /// The customer (expert) login may change sectionalizing when the unit offers more than
        /// one value for it.
        /// </summary>
        public static bool canViewSectionalizingAsExpert()
        {
            Settings s = SettingsSingleton.getInstance();
            if (!isExpertLogin(s) || !PossibleHardwareConfigurations.isSectionalizingEditable(s.UnitSettings.UnitType))
            {
                return false;
            }
            List<ushort> values = PossibleHardwareConfigurations.possibleSectionalizingValues(s.UnitSettings.UnitType);
            return values != null && values.Count > 1;
        }

        public static bool canViewSheathFaultAsExpert()
        {
            Settings s = SettingsSingleton.getInstance();
            Const.UnitType unit = s.UnitSettings.UnitType;
            if (!isExpertLogin(s) || !PossibleHardwareConfigurations.isSheathfaultEditable(unit))
            {
                return false;
            }
            List<bool> values = PossibleHardwareConfigurations.possibleSheathfaultValues(unit);
            return values != null && values.Count > 1;
        }

        public static bool canViewICEAsExpert()
        {
            Settings s = SettingsSingleton.getInstance();
            Const.UnitType unit = s.UnitSettings.UnitType;
            if (!isExpertLogin(s) || !PossibleHardwareConfigurations.isICEEditable(unit))
            {
                return false;
            }
            List<bool> values = PossibleHardwareConfigurations.possibleICEValues(unit);
            return values != null && values.Count > 1;
        }

        /// <summary>
        /// Extended range only exists on the single-shot capture boards.
        /// </summary>
        public static bool canViewExtendedRangeAsExpert()
        {
            Settings s = SettingsSingleton.getInstance();
            return isExpertLogin(s)
                && PossibleHardwareConfigurations.isTDRNeeded(s.UnitSettings.UnitType)
                && s.UnitSettings.CaptureBoardType != Const.CaptureBoardType.MULTISHOT
                && PossibleHardwareConfigurations.possibleExtendedRangeValues().Count > 1;
        }

        /// <summary>
        /// The customer login is the expert level of the unit configuration (the service login
        /// sees the full configuration anyway).
        /// </summary>
        private static bool isExpertLogin(Settings s)
        {
            return s.LoggedInUser == Settings.LoggedInUserType.CUSTOMER;
        }

        /// <summary>
        /// Measuring mode of the TDR for the unit mode: quick step measures automatically, expert
        /// mode manually.
        /// </summary>
        public static Settings.TDRMode reinterpretTDRMode(Settings.UnitMode unitMode)
        {
            return unitMode == Settings.UnitMode.Expert ? Settings.TDRMode.Manual : Settings.TDRMode.Automatic;
        }

        /// <summary>
        /// Index into Const.Delaytime_Values used until the user picks one: a non-upgraded
        /// EZRestore waits 15 (index 7), every other unit starts at the shortest delay.
        /// </summary>
        public static byte getDelayTimeDefault()
        {
            Settings.UnitConfig unit = SettingsSingleton.getInstance().UnitSettings;
            if (unit.UnitType == Const.UnitType.UN_EZRestore && !unit.Upgrade)
            {
                return 7;
            }
            return Const.Delaytime_Min;
        }

        /// <summary>
        /// True while the BurnARM cool-down that ends at endTicks runs, on units that have
        /// BurnARM at all.
        /// </summary>
        public static bool BurnARMCooldownInProgress(Const.UnitType unitType, long endTicks)
        {
            return PossibleHardwareConfigurations.isBurnARMNeeded(unitType) && DateTime.Now.Ticks < endTicks;
        }

        #endregion

        #region Texts

        /// <summary>
        /// Translated text shown while the unit performs the given action, e.g. the key
        /// "Action.SwitchingToSerial" for AC_SwitchingToSerial.
        /// </summary>
        public static string getSwitchingToMsg(Const.Action action)
        {
            string name = action.ToString();
            if (name.StartsWith("AC_"))
            {
                name = name.Substring(3);
            }
            return SettingsSingleton.getInstance().Translator.getTranslation("Action." + name);
        }

        /// <summary>
        /// Message key naming the safety-circuit contact that opened and switched HV off.
        /// </summary>
        public static string getKeyForHvOpenSecurity(Const.Security security)
        {
            return "SafetyCircuit.HvOpen." + securityName(security);
        }

        /// <summary>
        /// Message key naming the safety-circuit contact that keeps HV from being enabled.
        /// </summary>
        public static string getKeyForEnableHvSecurity(Const.Security security)
        {
            return "SafetyCircuit.EnableHv." + securityName(security);
        }

        private static string securityName(Const.Security security)
        {
            switch (security)
            {
                case Const.Security.SC_NONE: return "Closed";
                case Const.Security.SC_DISABLED: return "Disabled";
                case Const.Security.SC_HVON: return "HvOnButton";
                case Const.Security.SC_FOHM: return "GroundCheck";
                case Const.Security.SC_KEYSW: return "KeySwitch";
                case Const.Security.SC_EMERG: return "EmergencyStop";
                case Const.Security.SC_EXTKEYSW: return "ExternalKeySwitch";
                case Const.Security.SC_EXTEMERG: return "ExternalEmergencyStop";
                case Const.Security.SC_HVOFF: return "HvOffButton";
                case Const.Security.SC_CAPOVP: return "CapacitorOverpressure";
                default: return security.ToString();
            }
        }

        /// <summary>
        /// The abort reason that matches an opened safety-circuit contact; contacts without an
        /// abort reason of their own give NONE, the external emergency stop counts as emergency
        /// stop.
        /// </summary>
        public static Const.AbortedBy sc2abortedBy(Const.Security security)
        {
            switch (security)
            {
                case Const.Security.SC_EMERG:
                case Const.Security.SC_EXTEMERG:
                    return Const.AbortedBy.SC_EMERG;
                case Const.Security.SC_KEYSW: return Const.AbortedBy.SC_KEYSW;
                case Const.Security.SC_EXTKEYSW: return Const.AbortedBy.SC_EXTKEYSW;
                case Const.Security.SC_HVOFF: return Const.AbortedBy.SC_HVOFF;
                case Const.Security.SC_HVON: return Const.AbortedBy.SC_HVON;
                case Const.Security.SC_FOHM: return Const.AbortedBy.SC_FOHM;
                default: return Const.AbortedBy.NONE;
            }
        }

        /// <summary>
        /// Message key of the menu entry of a locate option, e.g. "LocateOption.MoveCableEnd".
        /// </summary>
        public static string getKeyForMenuItem(Const.Option option)
        {
            return "LocateOption." + optionName(option);
        }

        /// <summary>
        /// Message key of the description line of a locate option, e.g.
        /// "LocateOption.Description.MoveCableEnd".
        /// </summary>
        public static string getKeyForMenuItemDescription(Const.Option option)
        {
            return "LocateOption.Description." + optionName(option);
        }

        /// <summary>
        /// MOVE_CABLE_END becomes MoveCableEnd.
        /// </summary>
        private static string optionName(Const.Option option)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in option.ToString().Split('_'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                sb.Append(char.ToUpperInvariant(part[0]));
                sb.Append(part.Substring(1).ToLowerInvariant());
            }
            return sb.ToString();
        }

        #endregion

        #region Values

        public static bool contains(int[] values, int value)
        {
            if (values == null)
            {
                return false;
            }
            return Array.IndexOf(values, value) >= 0;
        }

        /// <summary>
        /// The measured voltage counts as reached once it is within the tolerance band below the
        /// reference (Const.TOLERANCE_VOLTAGE_FACTOR, 95 %).
        /// </summary>
        public static bool isToleranceReached(double measuredKV, double referenceKV)
        {
            return measuredKV >= referenceKV * Const.TOLERANCE_VOLTAGE_FACTOR;
        }

        public static double FeetInMeter(double feet)
        {
            return feet * Const.MetersPerFoot;
        }

        /// <summary>
        /// Buffer index (sample) at which a reflection from the given distance arrives: the
        /// distance over the cable velocity (V/2, or NVP times half the speed of light) gives the
        /// time, the sample period of the current range the index.
        /// </summary>
        public static double FeetIntoBufferIdx(int feet)
        {
            double meters = FeetInMeter(feet);
            double velocity = Memory.getInstance().CableVelocityValue;
            if (SettingsSingleton.getInstance().RateUnit == Settings.RateFactor.NVP)
            {
                velocity = Const.SPEED_OF_LIGHT_METERS_PER_USEC * velocity / 2.0;
            }
            double timeUSec = meters / velocity;
            return timeUSec / Memory.getInstance().CurrentRange.MIN_SAMPLE_PERIOD_USEC;
        }

        /// <summary>
        /// Seconds the HVPS needs to charge the surge capacitor to the given voltage at its
        /// maximum current (t = C * U / I with C = 2 * E / Umax²); 0 when the unit has no
        /// capacitor or current figure, which means no minimum applies.
        /// </summary>
        public static int getMinimumThumpTime(double voltageKV)
        {
            Settings.UnitConfig unit = SettingsSingleton.getInstance().UnitSettings;
            double maxJoules = unit.Capacitor;
            double maxKV = Unit.MaxThumpVoltage;
            double milliamps = unit.MaxCurrentOutputMilliamps;
            if (maxJoules <= 0 || maxKV <= 0 || milliamps <= 0 || voltageKV <= 0)
            {
                return 0;
            }
            double seconds = 2.0 * maxJoules * voltageKV / (maxKV * maxKV * milliamps);
            return (int)Math.Ceiling(seconds);
        }

        /// <summary>
        /// Setting (0..127, the wiper of the HVPS reference potentiometer) for a voltage, linear
        /// over the unit's maximum voltage without calibration.
        /// </summary>
        public static byte calcHVSetting(double voltageKV)
        {
            double maxKV = SettingsSingleton.getInstance().UnitSettings.Voltage;
            if (maxKV <= 0)
            {
                return 0;
            }
            double setting = Math.Round(voltageKV / maxKV * 127.0);
            if (setting < 0) setting = 0;
            if (setting > 127) setting = 127;
            return (byte)setting;
        }

        /// <summary>
        /// Setting of the HVPS reference for a voltage with the two-point calibration of the
        /// settings applied: the offsets at 1 kV and at the maximum voltage (stored in
        /// hundredths of a kV) are interpolated linearly and added before the conversion.
        /// </summary>
        public static byte calculateHVSetVoltage(double voltageKV)
        {
            Settings s = SettingsSingleton.getInstance();
            double maxKV = s.UnitSettings.Voltage;
            double offset1kV = s.HvOffset1kV / 100.0;
            double offsetMaxKV = s.HvOffsetMaxkV / 100.0;
            double offset = offset1kV;
            if (maxKV > 1.0)
            {
                offset = offset1kV + (offsetMaxKV - offset1kV) * (voltageKV - 1.0) / (maxKV - 1.0);
            }
            return calcHVSetting(voltageKV + offset);
        }

        #endregion

        #region Zoom

        /// <summary>
        /// The zoom steps of the trace plotter, from the whole range (0) to the strongest zoom:
        /// each step halves the visible width (width = range - Const.ZOOM_VALUE * factor) until
        /// it would fall below Const.MIN_VIEW_WIDTH.
        /// </summary>
        public static double[] getZoomValues()
        {
            int range = SettingsSingleton.getInstance().TdrRangeSize;
            List<double> values = new List<double>();
            double width = range;
            while (width >= Const.MIN_VIEW_WIDTH)
            {
                values.Add((range - width) / Const.ZOOM_VALUE);
                width /= 2.0;
            }
            if (values.Count == 0)
            {
                values.Add(0.0);
            }
            return values.ToArray();
        }

        /// <summary>
        /// The next stronger zoom step, or the strongest one.
        /// </summary>
        public static double getNextZoomValue(double zoomFactor)
        {
            double[] values = getZoomValues();
            foreach (double v in values)
            {
                if (v > zoomFactor + 1e-9)
                {
                    return v;
                }
            }
            return values[values.Length - 1];
        }

        /// <summary>
        /// The next weaker zoom step, or 0 (the whole range).
        /// </summary>
        public static double getPrevZoomValue(double zoomFactor)
        {
            double[] values = getZoomValues();
            for (int i = values.Length - 1; i >= 0; i--)
            {
                if (values[i] < zoomFactor - 1e-9)
                {
                    return values[i];
                }
            }
            return 0.0;
        }

        /// <summary>
        /// The zoom factor that shows the given width in samples, the inverse of the plotter's
        /// width formula.
        /// </summary>
        public static double getZoomfactorByWidth(double width)
        {
            double factor = (SettingsSingleton.getInstance().TdrRangeSize - width) / Const.ZOOM_VALUE;
            return factor < 0 ? 0 : factor;
        }

        #endregion

        #region Plotter

        /// <summary>
        /// Height of one pixel column when several samples fall on it (factor &gt;= 1): the mean
        /// of the samples of column 'column', taken every stepWidth bytes from the start pointer.
        /// </summary>
        public static unsafe double avgValueFittFEqualGreaterThan1(byte* trace, int column, byte stepWidth, double factor)
        {
            int first = (int)(column * factor);
            int last = (int)((column + 1) * factor);
            if (last <= first)
            {
                last = first + 1;
            }
            double sum = 0;
            for (int i = first; i < last; i++)
            {
                sum += trace[i * stepWidth];
            }
            return sum / (last - first);
        }

        /// <summary>
        /// Spreads fewer samples than pixels over the row (factor &lt; 1): each point gets the
        /// byte level linearly interpolated between its two neighbouring samples. samples covers
        /// the aligned range; startOffset samples before and endOffset samples after the visible
        /// window are cut off again.
        /// </summary>
        public static void avgValueFittFLowerThan1(Point[] dataRow, ref double[] samples, byte stepWidth, int endOffset, int startOffset)
        {
            if (dataRow == null || dataRow.Length == 0 || samples == null || samples.Length == 0)
            {
                return;
            }
            double step = stepWidth < 1 ? 1 : stepWidth;
            double visibleWidth = samples.Length * step - startOffset - endOffset;
            if (visibleWidth <= 0)
            {
                visibleWidth = samples.Length * step;
            }
            double samplesPerPixel = visibleWidth / dataRow.Length;
            for (int px = 0; px < dataRow.Length; px++)
            {
                double pos = (startOffset + px * samplesPerPixel) / step;
                int left = (int)Math.Floor(pos);
                if (left >= samples.Length - 1)
                {
                    dataRow[px].Y = (int)samples[samples.Length - 1];
                    continue;
                }
                if (left < 0)
                {
                    left = 0;
                    pos = 0;
                }
                double fraction = pos - left;
                dataRow[px].Y = (int)Math.Round(samples[left] + (samples[left + 1] - samples[left]) * fraction);
            }
        }

        #endregion

        #region CAN

        /// <summary>
        /// Payload of a capture command (CM_Capture), laid out like the TDR start report the
        /// board answers with: byte 1 gain, byte 2 delay time (high nibble) and pulse width (low
        /// nibble), bytes 3-4 start sample (big-endian), byte 5 step width, byte 6 number of
        /// frames minus one, byte 7 the TDR flags (Const.TDR_*).
        /// </summary>
        public static byte[] tdr(int gain, int pulseWidth, int stepWidth, int start, int delayTime, int frames, int flags)
        {
            byte[] data = new byte[8];
            data[1] = (byte)gain;
            data[2] = (byte)(((delayTime & 0x0F) << 4) | (pulseWidth & 0x0F));
            data[3] = (byte)((start >> 8) & 0xFF);
            data[4] = (byte)(start & 0xFF);
            data[5] = (byte)stepWidth;
            data[6] = (byte)(Math.Max(1, Math.Min(256, frames)) - 1);
            data[7] = (byte)flags;
            return data;
        }

        #endregion
    }
}
