namespace etray_core
{
    /// <summary>
    /// Told by a mode switch controller each time it completes a Direct/ARM switching cycle.
    /// </summary>
    public interface IModeSwitchObserver
    {
        void UpdateModeSwitchObserver();
    }
}
