/*
 * Supplies two trace paths, an old one and a new one.
 */
namespace etray_core
{
    public interface TracePathDirectory
    {
        string getOldTracePath();

        string getNewTracePath();
    }
}
