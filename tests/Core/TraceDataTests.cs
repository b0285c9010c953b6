/*
 * Tests TraceData, a byte buffer that holds Count samples starting at StartFilled and placed every
 * StepWidth bytes, by checking its end position, its signed normalised arrays and its clamped
 * offset. Stepped builds one sparse trace with a stray byte outside the held samples, shared by
 * two tests. TraceDataDiscriminator is checked on null, near-equal, clearly different and shorter
 * traces.
 */
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    public class TraceDataTests
    {
        // samples 130, 140, 150 held at buffer positions 2, 4 and 6 (step 2) of a 10-byte buffer
        private static Util.TraceData Stepped()
        {
            Util.TraceData td = new Util.TraceData(10);
            td.StartFilled = 2;
            td.StepWidth = 2;
            td.Count = 3;
            td.TraceBuffer[2] = 130;
            td.TraceBuffer[4] = 140;
            td.TraceBuffer[6] = 150;
            td.TraceBuffer[9] = 99; // not a held sample
            return td;
        }

        [Fact]
        public void NormalizedArraysAreSignedAroundTheMidline()
        {
            Util.TraceData td = Stepped();
            // 2 + 3 samples × step 2 = 8.
            Assert.Equal(8, td.EndFilled);
            // by buffer position: gaps repeat the sample before them, outside the held range is 0
            Assert.Equal(new[] { 0, 0, 2, 2, 12, 12, 22, 22, 0, 0 }, td.asNormalizedAnalyzeArray());
            Assert.Equal(new[] { 2, 12, 22 }, td.asNormalizedAnalyzeArrayTrimed());

            // samples announced past the end of the buffer do not exist
            td.StartFilled = 6;
            td.Count = 5;
            // 6 + 5 × 2 = 16 is cut to the buffer length 10, so the trimmed array has only
            // positions 6 and 8, where 150 gives 22 and the unset 0 gives −128.
            Assert.Equal(10, td.EndFilled);
            Assert.Equal(new[] { 22, -128 }, td.asNormalizedAnalyzeArrayTrimed());
            td.StartFilled = -1;
            Assert.Empty(td.asNormalizedAnalyzeArrayTrimed());

            Util.TraceData empty = new Util.TraceData(4);
            // A new trace has Count 0, so every position is 0 and the trimmed array is empty.
            Assert.Equal(new int[4], empty.asNormalizedAnalyzeArray());
            Assert.Empty(empty.asNormalizedAnalyzeArrayTrimed());
        }

        [Fact]
        public void OffsetShiftsOnlyHeldSamplesWithinTheByteRange()
        {
            Util.TraceData td = Stepped();
            td.offset(110);
            Assert.Equal(240, td.TraceBuffer[2]);
            Assert.Equal(250, td.TraceBuffer[4]);
            // 150 + 110 = 260 is clamped to 255, while the stray byte at 9 and the gap at 3 are
            // left alone.
            Assert.Equal(255, td.TraceBuffer[6]);
            Assert.Equal(99, td.TraceBuffer[9]);
            Assert.Equal(0, td.TraceBuffer[3]);
            // Subtracting 300 clamps every held sample at 0, which normalises to −128.
            td.offset(-300);
            Assert.Equal(new[] { -128, -128, -128 }, td.asNormalizedAnalyzeArrayTrimed());
        }

        [Fact]
        public void DiscriminatorTellsNewTracesFromRepeats()
        {
            TraceDataDiscriminator d = new TraceDataDiscriminator();
            Util.TraceData a = new Util.TraceData(4) { Count = 4 };
            Util.TraceData b = a.clone();
            // A missing first trace always counts as different.
            Assert.True(d.areTracesDifferentEnough(null, b));
            b.TraceBuffer[3] = 5;
            // Raising one sample by 5 is not enough to count as different, 6 is, and a different
            // Count is too.
            Assert.False(d.areTracesDifferentEnough(a, b));
            b.TraceBuffer[3] = 6;
            Assert.True(d.areTracesDifferentEnough(a, b));
            b = a.clone();
            b.Count = 3;
            Assert.True(d.areTracesDifferentEnough(a, b));
        }
    }
}
