/*
 * Marker capture option for double dispatch: accepting a visitor calls the visit overload for
 * BurnARMCaptureOption.
 */
namespace etray_core.Capture
{
    public class BurnARMCaptureOption : ICaptureOption
    {
        #region ICaptureOption Members

        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }

        #endregion
    }
}
