using System.IO;
using System.IO.Compression;

namespace etray_core
{
    /// <summary>
    /// Writes one trace container as a gzip-compressed ETRAY_nnnnnn.csv.gz in the trace folder, with
    /// the same columns and rows as CSVSaver writes uncompressed. Trace 42 becomes
    /// ETRAY_000042.csv.gz.
    /// </summary>
    public class GZippedCSVSaver : CSVSaver, ITraceContainerSaver
    {
        protected override TextWriter createWriter(string fileName)
        {
            return new StreamWriter(new GZipStream(new FileStream(fileName + ".gz", FileMode.Create, FileAccess.Write), CompressionMode.Compress));
        }
    }
}
