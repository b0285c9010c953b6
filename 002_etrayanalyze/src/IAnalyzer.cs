/*
 * Declares the result enums and the analyzer contract for trace analysis. Traces come in as int
 * arrays. Results for gain, fault, cable end and splice come back as enums, with positions
 * returned through out parameters.
 */
namespace etray_analyze
{
    // defines result of analyzation of fault
    public enum FaultPosition
    {
        Unknown,
        Ok,
        NoBreakdown,
        NoMatch,
        ProbableFailureFound,
    };

    public enum CableEnd
    {
        NoCable,
        OnGround,
        Short,
        Open,
    };


    // define types of fault results derived by ICE devices
    public enum ICEFaultPosition
    {
        Unknown,
        Ok,
        RETRY,
    };

    // defines result of analyzation of splice
    public enum SplicePosition
    {
        Unknown,
        Ok,
        NoMatch,
    };

    public enum GainCheck
    {
        Unknown,
        ToHigh,
        Ok,
    }

    public interface IAnalyzer
    {
        void Prepare();
        void SetTrace(int[] trace);
        void SetFaultTrace(int[] buf);
        int[] getBuffer();
        GainCheck CheckGain(int start, int width, bool finalForDisplay);
        FaultPosition DetermineFaultPosition(int start, out int pos, out int offset, bool relaxed);
        /// <summary>
        /// Reports how the cable ends, given the end of the test lead, and returns its position and
        /// two range values.
        /// </summary>
        CableEnd DetermineCableEndPosition(int endofTestLead, out int pos, out int range, out int rangeOverall);
        SplicePosition DetermineSplicePosition(int start, out int pos, out int offset, bool relaxed);
        bool SignificantChange();
        int DetermineStartImpulse();
        int EndOfStartPulse();
        int CableEndPeak();
        Transformer[] SearchTransformer(int start, int zeroPos, int cableend, int ignoreAtBeginning);
        /// <summary>
        /// Overload that also takes transformers found earlier.
        /// </summary>
        Transformer[] SearchTransformer(int start, int zeroPos, int cableend, Transformer[] foundTfs, int ignoreAtBeginning);
        bool SecondTransformerSearchRequired();
        DebugLines[] DataRowsToDraw();
        /// <summary>
        /// Works on a byte trace rather than the int arrays above, taking the original and the new
        /// gain values.
        /// </summary>
        byte[] recalculateTraceWithGain(byte[] trace, int orgGain, int newGain);
    }
}
