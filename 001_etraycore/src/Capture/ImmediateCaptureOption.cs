/*
 * A capture option with no data; visitor double dispatch selects its visit overload.
 */
namespace etray_core.Capture
{
    public class ImmediateCaptureOption : ICaptureOption
    {
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
