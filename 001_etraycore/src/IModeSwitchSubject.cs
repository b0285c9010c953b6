namespace etray_core
{
    /// <summary>
    /// A mode switch controller that observers can subscribe to.
    /// </summary>
    public interface IModeSwitchSubject
    {
        void Attach(IModeSwitchObserver observer);

        void Detach(IModeSwitchObserver observer);

        void Notify();
    }
}
