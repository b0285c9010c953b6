/*
 * Loads a TraceContainer from a CSV file whose first line holds comma-separated column names and
 * whose later lines hold one byte sample per column. The whole file is read into memory as lines
 * first. The primary well trace comes from the column named TdrTrace, and every column whose
 * header starts with "Raw fault" becomes one raw fault trace. Each trace is sized to the number of
 * data rows, and a missing column leaves the matching property null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using etray_core;

namespace etray_core.Capture
{
    public class TraceContainerReader :ITraceContainerReader
    {
        public TraceContainerReader()
        {
        }

        public TraceContainer readFromCSV(string filename)
        {
            TraceContainer tc = new TraceContainer();
            List<string> csvFile = readFromCSVIntoStringList(filename);

            tc.PrimaryWellTrace = buildPrimaryWellTraceFromCSVLines(csvFile);
            tc.RawFaultTraceList = buildRawFaultTraceListFromCSVLines(csvFile);

            return tc;
        }

        protected List<string> readFromCSVIntoStringList(string filename)
        {
            List<string> csvFile = new List<string>();
            using (TextReader tr = new StreamReader(filename))
            {
                string tr_input;
                while ((tr_input = tr.ReadLine()) != null)
                {
                    csvFile.Add(tr_input);
                }
                tr.Close();
            }
            return csvFile;
        }

        protected Util.TraceData buildPrimaryWellTraceFromCSVLines(List<string> csvFile)
        {
            Util.TraceData wellTrace = null;
            // The file must have at least a header line, or indexing csvFile[0] throws.
            List<string> csvHeaders = new List<string>(csvFile[0].Split(','));
            if (csvHeaders.Contains("TdrTrace"))
            {
                int defaultTrcIndex = csvHeaders.IndexOf("TdrTrace");
                // Capacity is the line count minus the header; e.g. a header plus 500 data lines
                // gives a 500-sample trace.
                wellTrace = new Util.TraceData(csvFile.Count - 1);
                for (int i = 1; i < csvFile.Count; i++)
                {
                    string[] dataLine = csvFile[i].Split(',');
                    // A non-numeric field makes ToByte throw FormatException, a value outside 0 to
                    // 255 throws OverflowException, and a row with too few fields throws on the
                    // index.
                    wellTrace.TraceBuffer[i - 1] = Convert.ToByte(dataLine[defaultTrcIndex]);
                    wellTrace.Count++;
                }
                wellTrace.Filled = true;
            }

            return wellTrace;
        }

        protected List<Util.TraceData> buildRawFaultTraceListFromCSVLines(List<string> csvFile)
        {
            List<Util.TraceData> rawFaultTraceList = new List<Util.TraceData>();
            List<string> csvHeaders = new List<string>(csvFile[0].Split(','));
            for (int colIndex = 0; colIndex < csvHeaders.Count; colIndex++)
            {
                if (csvHeaders[colIndex].StartsWith("Raw fault"))
                {
                    Util.TraceData rawTrace = new Util.TraceData(csvFile.Count - 1);
                    for (int i = 1; i < csvFile.Count; i++)
                    {
                        string[] dataLine = csvFile[i].Split(',');
                        int index = i - 1;
                        // Raw traces are added in column order, so the list order follows
                        // left-to-right header order.
                        rawTrace.TraceBuffer[index] = Convert.ToByte(dataLine[colIndex]);
                        rawTrace.Count++;
                    }
                    rawTrace.Filled = true;
                    rawFaultTraceList.Add(rawTrace);
                }
            }
            // An empty list is turned into null, so callers see null, not an empty list, when no
            // raw fault columns exist.
            if (rawFaultTraceList.Count == 0)
            {
                rawFaultTraceList = null;
            }

            return rawFaultTraceList;
        }
    }
}
