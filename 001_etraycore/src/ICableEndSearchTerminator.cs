namespace etray_core
{
    /// <summary>
    /// Decides whether the cable end search is repeated on a shorter range.
    /// </summary>
    public interface ICableEndSearchTerminator
    {
        /// <summary>
        /// rangeOverall is the significant range just found, rangeInSamples the sample count of
        /// the range it was searched on. True asks for the range to be reduced to rangeOverall and
        /// the search run again.
        /// </summary>
        bool shouldRedoCableEndSearch(int rangeOverall, int rangeInSamples);
    }
}
