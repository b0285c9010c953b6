using System;
using System.IO;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// A trace stored in the trace memory: the header read from its file (id, time, capture
        /// setup) and, once Util.readTraceData has run or when the screen built it itself, the
        /// traces and the plotter setup.
        /// </summary>
        public class TraceInfo
        {
            /// <summary>
            /// Id from Settings.NextTraceId; the file is named after it.
            /// </summary>
            public int TraceId { get; set; }

            /// <summary>
            /// The id with six digits, as in the file name: 42 gives "000042".
            /// </summary>
            public string TraceIdAsFormatString
            {
                get { return TraceId.ToString("000000"); }
            }

            /// <summary>
            /// Local time the trace was stored.
            /// </summary>
            public DateTime DateTime { get; set; }

            /// <summary>
            /// The trace file, e.g. ETRAY_000042.trc in the trace folder.
            /// </summary>
            public FileInfo File { get; set; }

            /// <summary>
            /// Name of the trace file without folder; empty for a trace not stored yet.
            /// </summary>
            public string FileName
            {
                get { return File != null ? File.Name : string.Empty; }
            }

            public byte GainIndex { get; set; }

            public byte DelayTime { get; set; }

            public byte PulseWidthIndex { get; set; }

            public double ZeroPoint { get; set; }

            /// <summary>
            /// True when the measurement stored the trace by itself, false when the user did.
            /// </summary>
            public bool SavedAutomatically { get; set; }

            public TraceContainer TraceContainer { get; set; }

            public GraphicalTracePlotter.Setup TracePlotterSetup { get; set; }

            /// <summary>
            /// File name used for the trace with the given id.
            /// </summary>
            public static string fileNameForId(int traceId)
            {
                return string.Format("ETRAY_{0:000000}.trc", traceId);
            }

            public override string ToString()
            {
                return string.Format("{0} {1:g}", TraceIdAsFormatString, DateTime);
            }
        }
    }
}
