// Stand-in for the device library that reports the hardware version of the GUI core module
// (the single-board computer the program runs on). On the PC it reports the version of the
// host's main board when the firmware tables give one as "major.minor", and 0 (unknown)
// otherwise.

using System;
using System.IO;
using System.Text.RegularExpressions;

public class GuiHwInformation
{
    private const string LinuxBoardVersion = "/sys/class/dmi/id/board_version";
    private const string WindowsBiosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";

    /// <summary>
    /// Version as (major &lt;&lt; 16) | minor; 0 when no version can be read.
    /// </summary>
    public uint GetGuiHwVersion()
    {
        return parseVersion(readBoardVersion());
    }

    private static string readBoardVersion()
    {
        try
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return Microsoft.Win32.Registry.GetValue(WindowsBiosKey, "BaseBoardVersion", null) as string;
            }
            if (File.Exists(LinuxBoardVersion))
            {
                return File.ReadAllText(LinuxBoardVersion);
            }
        }
        catch (Exception)
        {
            // not readable for this user: version unknown
        }
        return null;
    }

    private static uint parseVersion(string text)
    {
        if (text == null)
        {
            return 0;
        }
        Match m = Regex.Match(text, @"(\d+)\.(\d+)");
        uint major, minor;
        if (!m.Success || !uint.TryParse(m.Groups[1].Value, out major) || !uint.TryParse(m.Groups[2].Value, out minor))
        {
            return 0;
        }
        return ((major & 0xFFFF) << 16) | (minor & 0xFFFF);
    }
}
