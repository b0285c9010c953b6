using System;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// One captured TDR trace: the raw sample bytes (unsigned, centred on 128) together with
        /// the capture setup they were taken with. Samples are held at buffer index
        /// StartFilled + k * StepWidth for k = 0 .. Count-1, so Count is the number of samples
        /// and not necessarily TraceBuffer.Length.
        /// </summary>
        public class TraceData
        {
            /// <summary>
            /// What a trace is used for; the trace container tags each trace it holds.
            /// </summary>
            public enum TraceTyp
            {
                NONE = 0,
                PRIMARY_WELL_TRACE,
                SECONDARY_WELL_TRACE,
                FAULT_TRACE,
                OPTIMAL_FAULT_TRACE,
                SECONDARY_FAULT_TRACE,
                RAW_FAULT_TRACE,
                COMPARISON_TRACE,
                DEBUG_TRACE
            }

            /// <summary>
            /// Size of a buffer made without a size: the longest capture, a full multishot trace
            /// of 8192 samples (a legacy full trace is 4 x 2000 samples).
            /// </summary>
            public const int DEFAULT_BUFFER_SIZE = 8192;

            /// <summary>
            /// Midline of the unsigned samples; the analyzer works on samples minus this value.
            /// </summary>
            public const int SAMPLE_MIDLINE = 128;

            private volatile bool locked;

            public TraceData()
                : this(DEFAULT_BUFFER_SIZE)
            {
            }

            /// <summary>
            /// An empty trace (Count 0, not filled) with room for bufferSize samples at step
            /// width 1.
            /// </summary>
            public TraceData(int bufferSize)
            {
                TraceBuffer = new byte[bufferSize < 0 ? 0 : bufferSize];
                StepWidth = 1;
                StartFilled = 0;
                Count = 0;
                Filled = false;
                Typ = TraceTyp.NONE;
            }

            /// <summary>
            /// The sample bytes, indexed by sample position of the capture range.
            /// </summary>
            public byte[] TraceBuffer { get; set; }

            /// <summary>
            /// Number of samples held, spaced StepWidth apart from StartFilled on.
            /// </summary>
            public int Count { get; set; }

            /// <summary>
            /// Set once the trace holds a complete capture and may be drawn or analysed.
            /// </summary>
            public bool Filled { get; set; }

            /// <summary>
            /// Held by the plotter while it reads the buffer, so a writer can wait for it.
            /// </summary>
            public bool Locked
            {
                get { return locked; }
                set { locked = value; }
            }

            public byte GainIndex { get; set; }

            public byte PulseWidthIndex { get; set; }

            /// <summary>
            /// Distance in buffer positions between two held samples; at least 1.
            /// </summary>
            public byte StepWidth { get; set; }

            /// <summary>
            /// Buffer position of the first held sample.
            /// </summary>
            public int StartFilled { get; set; }

            /// <summary>
            /// Shift in byte levels the plotter adds when it draws the trace.
            /// </summary>
            public int VerticalOffset { get; set; }

            public TraceTyp Typ { get; set; }

            /// <summary>
            /// A deep copy: the buffer is copied, so the copy can be changed or kept while the
            /// original is overwritten by the next capture. The copy is not locked.
            /// </summary>
            public virtual TraceData clone()
            {
                TraceData copy = createEmptyCopy();
                copyTo(copy);
                return copy;
            }

            /// <summary>
            /// The object clone fills; subclasses return their own type.
            /// </summary>
            protected virtual TraceData createEmptyCopy()
            {
                return new TraceData(0);
            }

            protected virtual void copyTo(TraceData copy)
            {
                copy.TraceBuffer = (byte[])this.TraceBuffer.Clone();
                copy.Count = this.Count;
                copy.Filled = this.Filled;
                copy.GainIndex = this.GainIndex;
                copy.PulseWidthIndex = this.PulseWidthIndex;
                copy.StepWidth = this.StepWidth;
                copy.StartFilled = this.StartFilled;
                copy.VerticalOffset = this.VerticalOffset;
                copy.Typ = this.Typ;
            }

            /// <summary>
            /// Buffer position just behind the last held sample, limited to the buffer.
            /// </summary>
            public int EndFilled
            {
                get
                {
                    long end = (long)StartFilled + (long)effectiveStep() * Count;
                    return (int)Math.Min(end, TraceBuffer.Length);
                }
            }

            /// <summary>
            /// The whole buffer as signed samples (byte - 128) for the analyzer, indexed by
            /// buffer position like TraceBuffer. Positions between two held samples repeat the
            /// sample before them; positions outside the held range are 0 (the midline).
            /// </summary>
            public int[] asNormalizedAnalyzeArray()
            {
                int[] result = new int[TraceBuffer.Length];
                int step = effectiveStep();
                int end = EndFilled;
                for (int i = Math.Max(0, StartFilled); i < end; i++)
                {
                    int held = StartFilled + ((i - StartFilled) / step) * step;
                    result[i] = TraceBuffer[held] - SAMPLE_MIDLINE;
                }
                return result;
            }

            /// <summary>
            /// Only the held samples, one entry per sample (Count entries), as signed samples;
            /// positions in it are buffer positions divided by StepWidth.
            /// </summary>
            public int[] asNormalizedAnalyzeArrayTrimed()
            {
                int step = effectiveStep();
                int count = Count;
                if (StartFilled < 0 || count < 0)
                {
                    return new int[0];
                }
                // Samples past the end of the buffer do not exist and are left out.
                if ((long)StartFilled + (long)step * count > TraceBuffer.Length)
                {
                    count = Math.Max(0, (TraceBuffer.Length - StartFilled + step - 1) / step);
                }
                int[] result = new int[count];
                for (int k = 0; k < count; k++)
                {
                    result[k] = TraceBuffer[StartFilled + k * step] - SAMPLE_MIDLINE;
                }
                return result;
            }

            /// <summary>
            /// Shifts the held samples by amount byte levels (limited to 0..255), e.g. to lay a
            /// fault trace onto the well trace by the baseline difference the analyzer found.
            /// </summary>
            public void offset(int amount)
            {
                int step = effectiveStep();
                int end = EndFilled;
                for (int i = Math.Max(0, StartFilled); i < end; i += step)
                {
                    TraceBuffer[i] = (byte)Math.Max(byte.MinValue, Math.Min(byte.MaxValue, TraceBuffer[i] + amount));
                }
            }

            private int effectiveStep()
            {
                return StepWidth < 1 ? 1 : StepWidth;
            }
        }
    }
}
