/*
 * Returns the active trace path as a string.
 */
namespace etray_core
{
    public interface ITracePathStrategy
    {
        string getActiveTracePath();
    }
}
