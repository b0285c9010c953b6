/*
 * Event arguments for an OK screen event, adding nothing to ScreenEventArgs.
 */
namespace etray_core
{
    public class OkScreenEventArgs : ScreenEventArgs
    {
        public OkScreenEventArgs()
            : base()
        {

        }
    }
}
