using System.Drawing;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// A helper line of the analyzer (e.g. a detected slope) drawn over the trace in its own
        /// colour; the plotter recognises it by the DEBUG_TRACE type, and
        /// TraceContainer.ClearDebugTraceData removes it again.
        /// </summary>
        public class DebugTraceData : TraceData
        {
            public DebugTraceData()
                : base()
            {
                Typ = TraceTyp.DEBUG_TRACE;
                DrawingColor = Color.Red;
            }

            public DebugTraceData(int bufferSize)
                : base(bufferSize)
            {
                Typ = TraceTyp.DEBUG_TRACE;
                DrawingColor = Color.Red;
            }

            public Color DrawingColor { get; set; }

            protected override TraceData createEmptyCopy()
            {
                return new DebugTraceData(0);
            }

            protected override void copyTo(TraceData copy)
            {
                base.copyTo(copy);
                ((DebugTraceData)copy).DrawingColor = this.DrawingColor;
            }
        }
    }
}
