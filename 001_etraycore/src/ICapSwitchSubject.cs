namespace etray_core
{
    /// <summary>
    /// A cap switch controller that observers can subscribe to.
    /// </summary>
    public interface ICapSwitchSubject
    {
        void Attach(ICapSwitchObserver observer);

        void Detach(ICapSwitchObserver observer);

        void Notify();
    }
}
