namespace etray_core
{
    /// <summary>
    /// Told by a cap switch controller each time it completes a switching cycle.
    /// </summary>
    public interface ICapSwitchObserver
    {
        void Update();
    }
}
