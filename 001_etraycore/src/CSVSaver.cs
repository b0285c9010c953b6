/*
 * Writes a trace container to a CSV file in the configured trace folder, with one column per
 * present trace and one row per sample. save() passes only the container and the trace ID on, and
 * the file name comes from Settings.TracePath and the ID. The header row is built and written
 * first. It uses the same null-or-empty checks as the row builders, so each header cell lines up
 * with one value cell per row. Rows are gathered in one StringBuilder and written in a single
 * call, through the writer that createWriter() supplies.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;

namespace etray_core
{
    public class CSVSaver : ITraceContainerSaver
    {
        public void save(ITraceContainer tcInterface, int traceID, string path)
        {
            saveTraceContainerAsCSV(tcInterface, traceID);
        }

        protected void saveTraceContainerAsCSV(ITraceContainer tc, int traceId)
        {
            Settings s = SettingsSingleton.getInstance();
            // The ID is zero-padded to six digits, so trace 42 becomes ETRAY_000042.csv; a longer
            // ID is written in full.
            string fileNameie = Path.Combine(s.TracePath, string.Format("ETRAY_{0:000000}.csv", traceId));

            // Returns before createWriter is called, so no file is created or overwritten when
            // none of the TDR, fault or raw traces has data; Comp1 and Comp2 alone never produce a
            // file.
            if (FaultTraceIsNullOrEmpty(tc) && TDRTraceIsNullOrEmpty(tc) && RawFaultTraceListIsNullOrEmpty(tc))
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            // The writer is disposed when the using block ends, also if a sample lookup throws;
            // header text already flushed stays in the file.
            using (TextWriter eventTrace = createWriter(fileNameie))
            {
                if (!TDRTraceIsNullOrEmpty(tc))
                {
                    // Header order must match the sample order in the row loop: TDR, fault, raw,
                    // Comp1, Comp2. Every cell ends with a comma, so each line ends in a trailing
                    // comma, e.g. "TdrTrace,Raw fault trc 1 of 2,Raw fault trc 2 of 2,".
                    sb.Append(buildTDRTraceCSVHeader(tc));
                }
                if (!FaultTraceIsNullOrEmpty(tc))
                {
                    sb.Append(buildFaultTraceCSVHeader(tc));
                }
                if (!RawFaultTraceListIsNullOrEmpty(tc))
                {
                    sb.Append(buildRawFaultTraceListCSVHeader(tc));
                }
                if (!OptimalFaultTraceIsNullOrEmpty(tc))
                {
                    sb.Append(buildOptimalFaultTraceCSVHeader());
                }
                if (!SecondaryFaultTraceIsNullOrEmpty(tc))
                {
                    sb.Append(buildSecondaryFaultTraceCSVHeader());
                }
                // End the row with a <NEWLINE>
                sb.AppendLine("");

                int numSamples = 0;
                int sampleIndex = 0;
                eventTrace.Write(sb.ToString());
                eventTrace.Flush();
                // The row count comes from the first present trace in the order TDR, fault, raw.
                // The present fault and raw traces must have at least that many samples, or indexing
                // throws.
                if (!TDRTraceIsNullOrEmpty(tc))
                {
                    numSamples = tc.PrimaryWellTrace.Count;
                }
                else if (!FaultTraceIsNullOrEmpty(tc))
                {
                    numSamples = tc.FaultTrace.Count;
                }
                else
                {
                    numSamples = tc.RawFaultTraceList[0].Count;
                }
                // A fresh builder, since the header text has already been written out.
                sb = new StringBuilder();
                for (sampleIndex = 0; sampleIndex < numSamples; sampleIndex++)
                {
                    // The raw sample builder checks only the list for null, so every raw trace in it
                    // gets indexed here.
                    sb.Append(buildTDRTraceSample(tc, sampleIndex));
                    sb.Append(buildFaultTraceSample(tc, sampleIndex));
                    sb.Append(buildRawFaultTraceListSample(tc, sampleIndex));
                    // Comp1 and Comp2 cells are written whenever the trace is not null or empty,
                    // matching the headers; rows past the end of its buffer get a blank cell.
                    sb.Append(buildTraceListSample(tc.OptimalFaultTrace, sampleIndex));
                    sb.Append(buildTraceListSample(tc.SecondaryFaultTrace, sampleIndex));
                    // End the row with a <NEWLINE>
                    sb.AppendLine("");
                }
                eventTrace.Write(sb.ToString());
                eventTrace.Flush();
                eventTrace.Close();                
            } // using
        }

        /// <summary>
        /// Opens the file with append set to false, replacing any earlier file of the same name; a
        /// subclass can override this to return another TextWriter.
        /// </summary>
        protected virtual TextWriter createWriter(string fileName)
        {
            return new StreamWriter(fileName, false);
        }

        /// <summary>
        /// Each of these checks treats null and a zero Count alike; the header and sample builders
        /// rely on them to decide whether a column exists.
        /// </summary>
        protected bool OptimalFaultTraceIsNullOrEmpty(ITraceContainer tc)
        {
            return tc.OptimalFaultTrace == null || tc.OptimalFaultTrace.Count == 0;
        }

        protected bool SecondaryFaultTraceIsNullOrEmpty(ITraceContainer tc)
        {
            return tc.SecondaryFaultTrace == null || tc.SecondaryFaultTrace.Count == 0;
        }

        protected bool RawFaultTraceListIsNullOrEmpty(ITraceContainer tc)
        {
            return tc.RawFaultTraceList == null || tc.RawFaultTraceList.Count == 0;
        }

        protected bool TDRTraceIsNullOrEmpty(ITraceContainer tc)
        {
            return tc.PrimaryWellTrace == null || tc.PrimaryWellTrace.Count == 0;
        }

        protected bool FaultTraceIsNullOrEmpty(ITraceContainer tc)
        {
            return tc.FaultTrace == null || tc.FaultTrace.Count == 0;
        }

        protected string buildTDRTraceCSVHeader(ITraceContainer tc)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TdrTrace,");
            return sb.ToString();
        }

        protected string buildOptimalFaultTraceCSVHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Comp1,");
            return sb.ToString();
        }

        protected string buildSecondaryFaultTraceCSVHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Comp2,");
            return sb.ToString();
        }

        protected string buildOldCompoundFaultTraceCSVHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OldCompoundFaultTrace,");
            return sb.ToString();
        }

        /// <summary>
        /// Adds one numbered column per raw trace, counting from 1, e.g. "Raw fault trc 1 of 3," up
        /// to "Raw fault trc 3 of 3,".
        /// </summary>
        protected string buildRawFaultTraceListCSVHeader(ITraceContainer tc)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            for(i = 0; i < tc.RawFaultTraceList.Count; i++)
            {
                sb.Append(string.Format("Raw fault trc {0} of {1},", i + 1, tc.RawFaultTraceList.Count));
            }
            return sb.ToString();
        }

        protected string buildFaultTraceCSVHeader(ITraceContainer tc)
        {
            StringBuilder sb = new StringBuilder();
            if (tc.FaultTrace != null)
            {
                sb.Append("FaultTrace,");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string when the trace is absent, so a missing column adds no cell
        /// rather than a blank one.
        /// </summary>
        protected string buildTDRTraceSample(ITraceContainer tcInterface, int sampleIndex)
        {
            StringBuilder sb = new StringBuilder();
            if (!TDRTraceIsNullOrEmpty(tcInterface))
            {
                sb.Append(tcInterface.PrimaryWellTrace.TraceBuffer[sampleIndex] + ",");
            }
            return sb.ToString();
        }

        protected string buildFaultTraceSample(ITraceContainer tcInterface, int sampleIndex)
        {
            StringBuilder sb = new StringBuilder();
            if (!FaultTraceIsNullOrEmpty(tcInterface))
            {
                sb.Append(tcInterface.FaultTrace.TraceBuffer[sampleIndex] + ",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one cell per raw trace in list order, matching the raw header columns; an empty
        /// list adds nothing.
        /// </summary>
        protected string buildRawFaultTraceListSample(ITraceContainer tcInterface, int sampleIndex)
        {
            StringBuilder sb = new StringBuilder();
            if (tcInterface.RawFaultTraceList != null)
            {
                for (int i = 0; i < tcInterface.RawFaultTraceList.Count; i++)
                {
                    sb.Append(tcInterface.RawFaultTraceList[i].TraceBuffer[sampleIndex] + ",");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Bounds the index by TraceBuffer.Length rather than Count, so with 100 rows and a
        /// 60-element buffer, rows 60 to 99 get a lone comma.
        /// </summary>
        protected string buildTraceListSample(Util.TraceData td, int sampleIndex)
        {
            StringBuilder sb = new StringBuilder();
            if (td != null && td.Count > 0)
            {
                if (sampleIndex < td.TraceBuffer.Length)
                {
                    sb.Append(td.TraceBuffer[sampleIndex] + ",");
                }
                else
                {
                    sb.Append(",");
                }
            }
            return sb.ToString();
        }
    }
}
