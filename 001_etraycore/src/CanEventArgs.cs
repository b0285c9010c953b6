using System;
using System.Linq;

using FS.NetDCU.CanPort;

namespace etray_core
{
    /// <summary>
    /// describes the event that is fired when a can event is received from the FS.NetDCU.CanPort lib
    /// </summary>
    public class CanEventArgs : EventArgs
    {
        /// <summary>
        /// The raw CAN event as delivered by the CAN port library.
        /// </summary>
        private CanEvent canEvent;

        public CanEvent CanEvent
        {
            get { return canEvent; }
            set { canEvent = value; }
        }
    }
}
