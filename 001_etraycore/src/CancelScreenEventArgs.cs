using System;
using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// Event with wich you can cancel the screenchange on the ScreenProcessor-Object
    /// </summary>
    public class CancelScreenEventArgs : ScreenEventArgs
    {
    }
}
