/*
 * Lets each capture option hand itself to a visitor, which is the double-dispatch half of the
 * visitor pattern.
 */
namespace etray_core.Capture
{
    public interface ICaptureOption
    {
        void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor);
    }
}
