/*
 * Derives CSV file paths from a trace file's path by replacing ".trc" with ".csv" or ".csv.gz".
 * Replace changes every occurrence in the full path, directory names included.
 */
using System.IO;
using static etray_core.Util;
namespace etray_core
{
    public class TraceInfoAdapter
    {
        public FileInfo convertToTraceCSVFileInfo(TraceInfo ti)
        {
            FileInfo csvFileInfo = new FileInfo(ti.File.FullName.Replace(".trc", ".csv"));
            return csvFileInfo;
        }

        public FileInfo convertToGZippedTraceCSVFileInfo(TraceInfo ti)
        {
            FileInfo gzippedCsvFileInfo = new FileInfo(ti.File.FullName.Replace(".trc", ".csv.gz"));
            return gzippedCsvFileInfo;
        }
    }
}
