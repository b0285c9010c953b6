/*
 * A capture option with no state that passes itself to the visitor's PreTriggerCaptureOption
 * overload.
 */
namespace etray_core.Capture
{
	public class PreTriggerCaptureOption : ICaptureOption
	{
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
        
    }
}
