/*
 * Checks the trace analyzer through its interface: each test builds 1024-sample synthetic traces
 * with TraceBuilder, loads a reference trace and, where needed, a fault trace into an analyzer
 * from AnalyzerFactory, and asserts the result enum and out values of the fault, splice,
 * cable-end, transformer and gain methods. The tests read a bump's first argument as its sample
 * position and its second as its height, so every expected position follows from where the bumps
 * were placed. The rescaling test needs no trace at all.
 */
using etray_analyze;
using Xunit;

namespace etray.tests.Analyzer
{
    public class AnalyzerTests
    {
        /// <summary>
        /// Reference trace: a start pulse at 10 and a positive reflection at 700, which the
        /// cable-end test reads as an open end.
        /// </summary>
        private static int[] Normal()
        {
            return new TraceBuilder(1024).Bump(10, 100, 8).Bump(700, 80, 15).Build();
        }

        /// <summary>
        /// Same as Normal plus a negative bump at 400, so the two traces differ only there and
        /// fault and splice searches must land just before it.
        /// </summary>
        private static int[] WithBreakdownAt400()
        {
            return new TraceBuilder(1024).Bump(10, 100, 8).Bump(400, -80, 10).Bump(700, 80, 15).Build();
        }

        /// <summary>
        /// A null fault trace is passed on unchanged, which the Unknown cases rely on.
        /// </summary>
        private static IAnalyzer AnalyzerFor(int[] trace, int[] faultTrace)
        {
            IAnalyzer analyzer = AnalyzerFactory.newAnalyzer();
            analyzer.SetTrace(trace);
            analyzer.SetFaultTrace(faultTrace);
            return analyzer;
        }

        [Fact]
        public void FaultPositionIsTheFootOfTheBreakdown()
        {
            int pos, offset;
            // Both traces share one baseline, so no offset is expected.
            var result = AnalyzerFor(Normal(), WithBreakdownAt400()).DetermineFaultPosition(30, out pos, out offset, false);
            Assert.Equal(FaultPosition.Ok, result);
            Assert.InRange(pos, 375, 400);
            Assert.Equal(0, offset);
        }

        [Fact]
        public void FaultPositionRules()
        {
            int pos, offset;
            // identical traces: nothing broke down
            Assert.Equal(FaultPosition.NoBreakdown, AnalyzerFor(Normal(), Normal()).DetermineFaultPosition(30, out pos, out offset, false));
            // a missing or too short fault trace cannot be compared
            Assert.Equal(FaultPosition.Unknown, AnalyzerFor(Normal(), null).DetermineFaultPosition(30, out pos, out offset, false));
            // Twenty zero samples count as too short, just like a missing trace.
            Assert.Equal(FaultPosition.Unknown, AnalyzerFor(Normal(), new int[20]).DetermineFaultPosition(30, out pos, out offset, false));
            // a saturated fault trace before the breakdown means overdrive, not a breakdown
            int[] saturated = new TraceBuilder(1024).Bump(10, 100, 8).Bump(300, 130, 8).Bump(400, -80, 10).Bump(700, 80, 15).Build();
            Assert.Equal(FaultPosition.NoMatch, AnalyzerFor(Normal(), saturated).DetermineFaultPosition(30, out pos, out offset, false));
            // a baseline shift between the traces is reported as offset
            int[] shifted = WithBreakdownAt400();
            for (int i = 0; i < shifted.Length; i++)
                shifted[i] -= 5;
            // Every sample lowered by 5 shifts the whole baseline; with the last argument true
            // that shift comes back as a positive offset of 5.
            Assert.Equal(FaultPosition.Ok, AnalyzerFor(Normal(), shifted).DetermineFaultPosition(30, out pos, out offset, true));
            Assert.Equal(5, offset);
            // a fault trace that ends a few samples after the breakdown
            int[] shortFault = new int[405];
            // Only the first 405 samples are kept, five past the breakdown bump at 400.
            System.Array.Copy(WithBreakdownAt400(), shortFault, shortFault.Length);
            Assert.Equal(FaultPosition.Ok, AnalyzerFor(Normal(), shortFault).DetermineFaultPosition(30, out pos, out offset, false));
            Assert.InRange(pos, 375, 400);
        }

        [Fact]
        public void BreakdownCloseToStartIsOnlyProbableUnlessRelaxed()
        {
            int[] normal = new TraceBuilder(1024).Bump(10, 100, 8).Build();
            // The differences begin at 38, only 8 samples past the start index 30; with the last
            // argument false this gives ProbableFailureFound, with true Ok.
            int[] fault = new TraceBuilder(1024).Bump(10, 100, 8).Bump(38, 70, 3).Bump(52, -100, 3).Build();
            int pos, offset;
            IAnalyzer analyzer = AnalyzerFor(normal, fault);
            Assert.Equal(FaultPosition.ProbableFailureFound, analyzer.DetermineFaultPosition(30, out pos, out offset, false));
            // The same analyzer answers both calls from the traces set once.
            Assert.Equal(FaultPosition.Ok, analyzer.DetermineFaultPosition(30, out pos, out offset, true));
            // the splice check maps a probable failure to a found splice
            Assert.Equal(SplicePosition.Ok, analyzer.DetermineSplicePosition(30, out pos, out offset, false));
        }

        [Fact]
        public void SplicePositionFollowsTheTraceDifference()
        {
            int pos, offset;
            Assert.Equal(SplicePosition.Ok, AnalyzerFor(Normal(), WithBreakdownAt400()).DetermineSplicePosition(30, out pos, out offset, false));
            Assert.InRange(pos, 375, 400);
            // Identical traces give NoMatch here, where the fault search gives NoBreakdown.
            Assert.Equal(SplicePosition.NoMatch, AnalyzerFor(Normal(), Normal()).DetermineSplicePosition(30, out pos, out offset, false));
            Assert.Equal(SplicePosition.Unknown, AnalyzerFor(Normal(), null).DetermineSplicePosition(30, out pos, out offset, false));
        }

        [Fact]
        public void CableEndOpenShortOrNone()
        {
            int pos, range, rangeOverall;
            IAnalyzer analyzer = AnalyzerFor(Normal(), null);
            // The position is the foot before the reflection, while CableEndPeak gives the peak
            // near 700; a start at 900 lies past that reflection, so no end is found.
            Assert.Equal(CableEnd.Open, analyzer.DetermineCableEndPosition(50, out pos, out range, out rangeOverall));
            Assert.InRange(pos, 640, 700);
            Assert.InRange(analyzer.CableEndPeak(), 695, 705);
            Assert.True(range > pos);

            int[] shorted = new TraceBuilder(1024).Bump(10, 100, 8).Bump(700, -80, 15).Build();
            Assert.Equal(CableEnd.Short, AnalyzerFor(shorted, null).DetermineCableEndPosition(50, out pos, out range, out rangeOverall));
            Assert.InRange(pos, 640, 700);

            // An all-zero trace has neither start pulse nor reflection.
            Assert.Equal(CableEnd.NoCable, AnalyzerFor(new int[1024], null).DetermineCableEndPosition(50, out pos, out range, out rangeOverall));
            // a reflection inside the test lead is no cable end
            Assert.Equal(CableEnd.NoCable, AnalyzerFor(Normal(), null).DetermineCableEndPosition(900, out pos, out range, out rangeOverall));
        }

        [Fact]
        public void TransformerSearchFindsTheDip()
        {
            int[] trace = new TraceBuilder(1024).Bump(10, 100, 8).Bump(300, -40, 6).Bump(800, 80, 15).Build();
            IAnalyzer analyzer = AnalyzerFor(trace, null);
            // Searches from 30 up to the cable end at 800; the dip at 300 is the only find, with
            // likelyhood 100.
            Transformer[] found = analyzer.SearchTransformer(30, 0, 800, 0);
            Assert.Single(found);
            Assert.InRange(found[0].position, 280, 300);
            Assert.Equal(100, found[0].likelyhood);
            // finds before zero point plus the ignored length are dropped
            Assert.Empty(analyzer.SearchTransformer(30, 0, 800, 295));
            // a cable end before the start gives no result
            Assert.Null(analyzer.SearchTransformer(500, 0, 100, 0));
        }

        [Fact]
        public void SecondTransformerSearchMergesWithEarlierFinds()
        {
            int[] trace = new TraceBuilder(1024).Bump(10, 100, 8).Bump(300, -40, 6).Bump(800, 80, 15).Build();
            IAnalyzer analyzer = AnalyzerFor(trace, null);
            // Earlier finds come first, in their given order, and the new dip follows them.
            Transformer[] merged = analyzer.SearchTransformer(30, 0, 800, new[] { new Transformer(600, 50) }, 0);
            Assert.Equal(2, merged.Length);
            Assert.Equal(600, merged[0].position);
            Assert.InRange(merged[1].position, 280, 300);
            // a new find within 20 samples of a known one is not added again
            Transformer[] known = analyzer.SearchTransformer(30, 0, 800, new[] { new Transformer(295, 50) }, 0);
            Assert.Single(known);
            Assert.Equal(295, known[0].position);
            // under 50 samples to search: the earlier finds come back as they are
            Transformer[] earlier = { new Transformer(600, 50) };
            // From 770 to 800 is 30 samples, under 50, so the very same array instance is
            // returned.
            Assert.Same(earlier, analyzer.SearchTransformer(770, 0, 800, earlier, 0));
        }

        [Fact]
        public void GainCheckLimitsDependOnDisplay()
        {
            IAnalyzer analyzer = AnalyzerFor(Normal(), null);
            // Starting at 30 leaves the start pulse out, so only the reflection of height 80
            // counts.
            Assert.Equal(GainCheck.Ok, analyzer.CheckGain(30, 1024, false));
            // the start pulse (100) is over the display limit of 90 but under 126
            Assert.Equal(GainCheck.ToHigh, analyzer.CheckGain(0, 1024, true));
            Assert.Equal(GainCheck.Ok, analyzer.CheckGain(0, 1024, false));
            // width is an end index
            Assert.Equal(GainCheck.Ok, analyzer.CheckGain(0, 2, true));
            // A bump of 127 exceeds even the limit of 126 that applies without the display.
            int[] saturated = new TraceBuilder(1024).Bump(500, 127, 5).Build();
            Assert.Equal(GainCheck.ToHigh, AnalyzerFor(saturated, null).CheckGain(30, 1024, false));
        }

        [Fact]
        public void TraceIsRescaledToANewGain()
        {
            IAnalyzer analyzer = AnalyzerFactory.newAnalyzer();
            // two steps lower: the deviation from 128 grows by 1.175^2, clamped to 1..255
            Assert.Equal(new byte[] { 128, 197, 58, 255, 1 }, analyzer.recalculateTraceWithGain(new byte[] { 128, 178, 78, 250, 0 }, 5, 3));
            // two steps higher: it shrinks by the same factor
            Assert.Equal(new byte[] { 128, 164, 91 }, analyzer.recalculateTraceWithGain(new byte[] { 128, 178, 78 }, 3, 5));
        }
    }
}
