namespace etray_core.Capture
{
    /// <summary>
    /// Option that asks for nothing: a plain capture with no flag set. No visitor has an overload
    /// for it, so accepting a visitor leaves the visitor's state as it was.
    /// </summary>
    public class NoneCaptureOption : ICaptureOption
    {
        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            // Deliberately no dispatch: this option contributes no flag and no setting.
        }
    }
}
