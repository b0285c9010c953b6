using System.IO;
using System.IO.Compression;
using System.Text;

namespace etray_core
{
    /// <summary>
    /// Writes one trace container as a gzip-compressed ETRAY_nnnnnn.csv.gz, with the same columns
    /// and rows as CSVSaver writes uncompressed: TDR, fault, raw traces, Comp1, Comp2. Trace 42
    /// becomes ETRAY_000042.csv.gz.
    /// </summary>
    public class GZippedCSVSaver : CSVSaver, ITraceContainerSaver
    {
        /// <summary>
        /// path is the folder to write to; an empty path means the current trace folder. An
        /// existing file with the same ID is overwritten. Nothing is written when the TDR, fault
        /// and raw traces are all null or empty.
        /// </summary>
        public new void save(ITraceContainer tcInterface, int traceID, string path)
        {
            string folder = string.IsNullOrEmpty(path) ? SettingsSingleton.getInstance().TracePath : path;
            string fileName = Path.Combine(folder, string.Format("ETRAY_{0:000000}.csv.gz", traceID));
            saveTraceContainerAsGZippedCSV(tcInterface, fileName);
        }

        protected void saveTraceContainerAsGZippedCSV(ITraceContainer tc, string fileName)
        {
            if (FaultTraceIsNullOrEmpty(tc) && TDRTraceIsNullOrEmpty(tc) && RawFaultTraceListIsNullOrEmpty(tc))
            {
                return;
            }

            using (FileStream file = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (GZipStream zip = new GZipStream(file, CompressionMode.Compress))
            using (TextWriter csv = new StreamWriter(zip, new UTF8Encoding(false)))
            {
                StringBuilder sb = new StringBuilder();
                if (!TDRTraceIsNullOrEmpty(tc))
                {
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
                sb.AppendLine("");
                csv.Write(sb.ToString());

                // The row count comes from the first present trace in the order TDR, fault, raw,
                // as in the plain CSV.
                int numSamples;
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

                for (int sampleIndex = 0; sampleIndex < numSamples; sampleIndex++)
                {
                    sb = new StringBuilder();
                    sb.Append(buildTDRTraceSample(tc, sampleIndex));
                    sb.Append(buildFaultTraceSample(tc, sampleIndex));
                    sb.Append(buildRawFaultTraceListSample(tc, sampleIndex));
                    sb.Append(buildTraceListSample(tc.OptimalFaultTrace, sampleIndex));
                    sb.Append(buildTraceListSample(tc.SecondaryFaultTrace, sampleIndex));
                    sb.AppendLine("");
                    csv.Write(sb.ToString());
                }
                csv.Flush();
            }
        }
    }
}
