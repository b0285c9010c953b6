/*
 * Puts elapsed milliseconds, returned as an int, behind an interface.
 */
namespace etray_core
{
    public interface TimeSource
    {
        int getElapsedMilliseconds();
    }
}
