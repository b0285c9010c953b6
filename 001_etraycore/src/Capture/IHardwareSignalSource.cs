/*
 * Contract for any type that can hand out an IOBoard.Signal on request.
 */
namespace etray_core.Capture
{
    public interface IHardwareSignalSource
    {
        IOBoard.Signal GetSignal();
    }
}
