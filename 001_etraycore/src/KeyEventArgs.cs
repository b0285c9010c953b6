using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// describes the event that is fired when the user has pressed a key and the cmd label has recognized the pressing
    /// </summary>
    public class KeyDownEventArgs : KeyEventArgs
    {
        /// <summary>
        /// Only KeyData is copied; Handled and SuppressKeyPress from the source args are not
        /// carried over.
        /// </summary>
        public KeyDownEventArgs(KeyEventArgs kea)
            : base(kea.KeyData)
        {      
        }
    }

    /// <summary>
    /// describes the event that is fired when the user has released a key and the cmd label has recognized the releasing
    /// </summary>
    public class KeyUpEventArgs : KeyEventArgs
    {
        /// <summary>
        /// Like KeyDownEventArgs, this copies only KeyData from the original key args.
        /// </summary>
        public KeyUpEventArgs(KeyEventArgs kea)
            : base(kea.KeyData)
        {        
        }
    }
}
