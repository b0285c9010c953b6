namespace etray_core
{
    /// <summary>
    /// Releases the high voltage after a shot, in the way the active measurement needs.
    /// </summary>
    public interface IHVReleaseStrategy
    {
        void releaseHV();
    }
}
