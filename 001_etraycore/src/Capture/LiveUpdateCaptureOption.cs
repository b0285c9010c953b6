/*
 * Marks a live-update capture and hands visitors this concrete type.
 */
namespace etray_core.Capture
{
    public class LiveUpdateCaptureOption : ICaptureOption
    {
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }

}
