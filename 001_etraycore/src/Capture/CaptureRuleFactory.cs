/*
 * TriggerCaptureOption dispatches itself to the visitor's matching visit overload.
 */
namespace etray_core.Capture
{
    public class TriggerCaptureOption : ICaptureOption
    {
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
