namespace etray_core
{
    /// <summary>
    /// The legacy boards set their range to any sample count, so each repeat searches exactly the
    /// significant range found before. The search is repeated while that range still cuts off
    /// more than a quarter of the trace; as the range shrinks every time, it ends.
    /// </summary>
    public class LegacyCableEndSearchTerminator : ICableEndSearchTerminator
    {
        /// <summary>
        /// E.g. a significant range of 700 on 1000 samples is repeated, 800 on 1000 is not.
        /// </summary>
        public bool shouldRedoCableEndSearch(int rangeOverall, int rangeInSamples)
        {
            return rangeOverall < (rangeInSamples - rangeInSamples / 4);
        }
    }
}
