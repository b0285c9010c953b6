/*
 * Process-wide log writer: static methods funnel into one lazily created instance that appends
 * timestamped lines to a log file and keeps recent lines in memory. Every write and flush takes
 * w_Lock, instance creation takes m_Lock, and the file path is fixed when the instance is created.
 * It also offers named elapsed-time markers, memory stamps and a debug-level filter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using static etray_core.Util;

namespace etray_core
{
    public class TraceMonitor
    {
        /// <summary>
        /// is the name of the logfile on SD card
        /// </summary>
        static public string LogFile
        {
            // On a WinCE device with an SD card, the log directory is created if absent and a file
            // over 5248000 bytes is rotated first. An exception there falls back to the
            // application data folder, and any other device gets a relative path.
            get
            {
                try
                {
                    if (Util.isWinCEDevice() && Util.isSDCardAvailable())
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo("/SDCard/log");
                        if (!directoryInfo.Exists)
                        {
                            directoryInfo.Create();
                        }
                        FileInfo file = new FileInfo("/SDCard/log/etray.log");
                        if (file.Exists && (file.Length > 5248000))
                        {
                            Util.rotateLogfile(file.FullName);
                        }
                        return "/SDCard/log/etray.log";
                    }
                }
                catch (Exception)
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/etray.log";
                }
                return "etray.log";
            }
        }


        /// <summary>
        /// Called to log the first chance exeption.
        /// </summary>
        static public void WriteExeption(Exception e)
        { 
            // The write and the flush happen under one hold of w_Lock, so the exception line
            // leaves the writer's buffer straight away.
            lock (w_Lock)
            {
                getInstance().write("Exeption occured, Message: " + e.Message + ", StrackTrace: " + e.StackTrace);
                getInstance().flush();
            }
        }

        /// <summary>
        /// m_Lock guards only instance creation; w_Lock serialises every write and flush, so lines
        /// from several threads do not interleave.
        /// </summary>
        private static readonly object m_Lock = new object();
        private static readonly object w_Lock = new object();
        private static TraceMonitor m_Instance;

        private Stopwatch _stopwatch;

        public enum Event
        {
            RELEASED_SHOOTS
        }
        /// <summary>
        /// Read once when the type initialises, so loglevelChanged must be called to pick up a
        /// later settings change.
        /// </summary>
        private static Settings.Loglevel loglevel = SettingsSingleton.getInstance().LogLevel;

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet.
        /// </summary>
        static private TraceMonitor getInstance()
        {
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new TraceMonitor();
                    }
                }
            }
            return m_Instance;
        }

        // Logging
        private StreamWriter writer;
        private DateTime dtInitial;
        private Queue<string> logBuffer = new Queue<string>(500);

        private TraceMonitor()
        {
            // LogFile is evaluated only here, so the directory check and size rotation run once
            // per process.
            string filename = LogFile;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            dtInitial = DateTime.Now;
            // The file is opened for appending in UTF-8 with a small buffer, so lines may stay
            // buffered until a flush.
            writer = new StreamWriter(filename, true, System.Text.Encoding.UTF8, 1024);
        }

        private void write(string message)
        {
			// Nothing is logged or buffered while the SD card is unavailable, whichever path
			// LogFile chose.
			if (!Util.isSDCardAvailable())
			{
				return;
			}
            string line = string.Format("{0} {1:00}:{2:00}:{3:00}.{4:000}: {5}", DateTime.Now.ToShortDateString(), DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, message);
            logBuffer.Enqueue(line);
            // The in-memory queue is trimmed to the latest 300 lines after each enqueue.
            while (logBuffer.Count > 300)
            {
                logBuffer.Dequeue();
            }

            // The file timestamp is the start time plus the stopwatch's elapsed time, so it keeps
            // rising even if the system clock changes after startup; the in-memory line uses
            // DateTime.Now instead.
            DateTime dt = dtInitial.AddTicks(_stopwatch.Elapsed.Ticks);

            writer.WriteLine(string.Format("{0} {1:00}:{2:00}:{3:00}.{4:000}: {5}", dt.ToShortDateString(), dt.Hour, dt.Minute, dt.Second, dt.Millisecond, message));        
        }

        private void flush()
        {
            if (!Util.isSDCardAvailable())
            {
                return;
            }
            writer.Flush();
        }

        // Profiling
        Dictionary<string, long> markers = new Dictionary<string, long>();

        private Dictionary<string, long> Markers
        {
            get
            {
                return this.markers;
            }
        }

        static public void Mark(string marker)
        {
            TraceMonitor writer = TraceMonitor.getInstance();
            
            
            // Runs under w_Lock, like Write.
            lock (w_Lock)
            {
            // The first Mark of a name only records the time; each later Mark logs the interval
            // since the previous one and restarts it. Ticks are 100 ns, so dividing by 10000 gives
            // milliseconds: 25,000,000 ticks log 2500ms.
            if (writer.Markers.ContainsKey(marker))
            {
                long lastTime = writer.Markers[marker];
                writer.Markers[marker] = DateTime.Now.Ticks;
                long interval = (DateTime.Now.Ticks - lastTime) / 10000;
                writer.write(marker + " " + interval + "ms");
            }
            else
            {
                writer.Markers.Add(marker, DateTime.Now.Ticks);
            }
            }

        }

        static public void Write(string message)
        {
            lock (w_Lock)
            {
                getInstance().write(message);
            }
        }

        static public void Warn(string message)
        {
            lock (w_Lock)
            {
                getInstance().write("WARN " + message);
            }
        }

        public static void MemoryStamp()
        {
            try
            {
                // Any failure of the native memory query is swallowed, so a memory stamp never
                // disturbs the caller. The logged figures are in KB.
                InteropServicesWrapper.MemoryStatus memStatus = new InteropServicesWrapper.MemoryStatus();

                if (InteropServicesWrapper.GlobalMemoryStatus(ref memStatus))
                {

                    string message = "Memory: MemoryLoad: " + memStatus.dwMemoryLoad + ", AvailPhys: " + (memStatus.ullAvailPhys / 1024) + ", UsedMemory: " + (System.GC.GetTotalMemory(false) / 1024);
                    Write(message);
                    Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void loglevelChanged()
        {
            loglevel = SettingsSingleton.getInstance().LogLevel;
        }

        public static void Debug(string message)
        {
            // Messages are dropped unless the cached level is at least Debug.
            if(loglevel < Settings.Loglevel.Debug)
                return;
            Write(message);
        }

        static public void Flush()
        {
            lock (w_Lock)
            {
                getInstance().flush();
            }
        }

        static public void LogException(Exception e)
        {
            // The inner exception contributes only its message; the stack trace logged is the
            // outer exception's.
            if (e.InnerException != null)
            {
                Write(e.Message + ", " + e.InnerException.Message + e.StackTrace);
            }
            else
            {
                Write(e.Message + e.StackTrace);
            }
            Flush();
        }

        static public void countReleasedShoot()
        {
            TraceMonitor counter = TraceMonitor.getInstance();
        }

        static public void countEvent()
        {
        }

        private void storeEventCounterValues()
        {
        } 
    }
}
