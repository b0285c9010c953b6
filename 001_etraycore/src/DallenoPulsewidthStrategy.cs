namespace etray_core
{
    /// <summary>
    /// Strategie zur Ermittlung der empfohlenen Intagratorlänge in Abhängigkeit von der Messrange.
    /// </summary>
    public class DallenoPulsewidthStrategy : IPulsewidthStrategy
    {

        /// <summary>
        /// Each doubling of the range from 4000 samples up raises the pulse width by one step; for
        /// example 9000 samples gives 4 and below 4000 gives 2.
        /// </summary>
        public byte recommendPulsewidthForRange(int samples)
        {
            if (samples >= 16000)
                return 5;
            if (samples >= 8000)
                return 4;
            if (samples >= 4000)
                return 3;
            return 2;
        }
    }
}
