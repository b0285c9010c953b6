// Stand-in for the Windows CE interop wrapper of the device (coredll.dll GetLocalTime,
// SetLocalTime and GlobalMemoryStatus). It works on the PC: the clock is the host's local time
// plus an offset the program sets (the host clock itself is never changed), and the memory
// status comes from the operating system (kernel32 on Windows, /proc/meminfo elsewhere).

using System;
using System.IO;
using System.Runtime.InteropServices;

public static class InteropServicesWrapper
{
    /// <summary>
    /// Layout of the Win32 SYSTEMTIME structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }

    /// <summary>
    /// Layout of the Win32 MEMORYSTATUSEX structure; off Windows only the memory load and the
    /// physical memory are filled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatus
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    }

    private static readonly object clockLock = new object();

    /// <summary>
    /// Difference between the clock the program set and the host clock.
    /// </summary>
    private static TimeSpan clockOffset = TimeSpan.Zero;

    /// <summary>
    /// Current local time of the program's clock.
    /// </summary>
    public static void GetLocalTime(ref SystemTime st)
    {
        DateTime now;
        lock (clockLock)
        {
            now = DateTime.Now + clockOffset;
        }
        st.Year = (ushort)now.Year;
        st.Month = (ushort)now.Month;
        st.DayOfWeek = (ushort)now.DayOfWeek;
        st.Day = (ushort)now.Day;
        st.Hour = (ushort)now.Hour;
        st.Minute = (ushort)now.Minute;
        st.Second = (ushort)now.Second;
        st.Milliseconds = (ushort)now.Millisecond;
    }

    /// <summary>
    /// Sets the program's clock to st. Returns false when st is not a valid date and time.
    /// </summary>
    public static bool SetLocalTime(ref SystemTime st)
    {
        DateTime wanted;
        try
        {
            wanted = new DateTime(st.Year, st.Month, st.Day, st.Hour, st.Minute, st.Second, st.Milliseconds, DateTimeKind.Local);
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
        lock (clockLock)
        {
            clockOffset = wanted - DateTime.Now;
        }
        return true;
    }

    /// <summary>
    /// Fills ms with the memory status of the machine. Returns false when it cannot be read.
    /// </summary>
    public static bool GlobalMemoryStatus(ref MemoryStatus ms)
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            ms.dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatus));
            return GlobalMemoryStatusEx(ref ms);
        }
        return readProcMeminfo(ref ms);
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatus ms);

    /// <summary>
    /// Linux: values of /proc/meminfo are in kB.
    /// </summary>
    private static bool readProcMeminfo(ref MemoryStatus ms)
    {
        const string meminfo = "/proc/meminfo";
        if (!File.Exists(meminfo))
        {
            return false;
        }
        ulong total = 0, available = 0, free = 0;
        bool haveAvailable = false;
        foreach (string line in File.ReadAllLines(meminfo))
        {
            string[] parts = line.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            ulong kb;
            if (parts.Length < 2 || !ulong.TryParse(parts[1], out kb))
            {
                continue;
            }
            switch (parts[0])
            {
                case "MemTotal": total = kb * 1024; break;
                case "MemAvailable": available = kb * 1024; haveAvailable = true; break;
                case "MemFree": free = kb * 1024; break;
            }
        }
        if (total == 0)
        {
            return false;
        }
        if (!haveAvailable)
        {
            available = free;
        }
        ms.dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatus));
        ms.ullTotalPhys = total;
        ms.ullAvailPhys = available;
        ms.dwMemoryLoad = (uint)((total - Math.Min(available, total)) * 100 / total);
        return true;
    }
}
