namespace etray_core
{
    /// <summary>
    /// Told by the tracker each time a tracked item changes, with the item key and its new value.
    /// </summary>
    public interface INotifyETrayItemObserver
    {
        void notify(string item, long value);
    }
}
