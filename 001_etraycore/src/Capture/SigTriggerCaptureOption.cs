namespace etray_core.Capture
{
    /// <summary>
    /// Asks the board to trigger the capture on the signal of the HV release (signal trigger), as
    /// used for ICE captures; the visitors turn it into the matching flag bit.
    /// </summary>
    public class SigTriggerCaptureOption : ICaptureOption
    {
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
