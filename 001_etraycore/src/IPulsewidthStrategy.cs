namespace etray_core
{
    /// <summary>
    /// Recommends the pulse width index for a measuring range given in samples per trace.
    /// </summary>
    public interface IPulsewidthStrategy
    {
        byte recommendPulsewidthForRange(int samples);
    }
}
