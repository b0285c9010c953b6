/*
 * Appends charge-monitor lines to a text file on the microSD card on a Windows CE device, or in
 * the working directory elsewhere.
 */
using System.IO;

namespace etray_core
{
    public class ChargeMonitorLogger
    {

        /// <summary>
        /// Static, so every instance shares one path and each new instance resets it.
        /// </summary>
        private static string _path;
        private static string _logName;
        private static string _logPath;
        private static TextWriter _tw;

        public ChargeMonitorLogger()
        {
            if (Util.isWinCEDevice())
            {
                _path = Util.getMicroSDCardRoot().FullName;
            }
            else
            {
                _path = "./";
            }
            _logName = "ChargeMonitorLog.txt";
            _logPath = Path.Combine(_path, _logName);
        }

        public string LogFile
        {
            get { return _logPath.ToString(); }
        }

        public void write(string line)
        {

            // When the card check fails the line is dropped silently, whatever the device.
            if (Util.isSDCardAvailable() == false)
            {
                return;
            }

            // Opening in append mode on each call keeps the file closed between writes.
            using (StreamWriter tw = new StreamWriter(_logPath, true))
            {
                _tw = tw;
                _tw.WriteLine(line);
                _tw.Flush();
                _tw.Close();
            }

        }
    }
}
