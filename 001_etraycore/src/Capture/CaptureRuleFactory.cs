namespace etray_core.Capture
{
    /// <summary>
    /// Lets capture options be handled by type through a visitor, without type checks.
    /// </summary>
    public interface ICaptureOption
    {
        // this will call a visitor on the callers instance
        void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor);
    }

    public interface ICaptureOptionVisitor
    {
        void visit(TriggerCaptureOption tco);
    }

    public class TriggerCaptureOption : ICaptureOption
    {
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
