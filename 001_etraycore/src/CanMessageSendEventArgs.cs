/*
 * Event data that carries one CanMessage, set through the constructor and replaceable later
 * through the CanMessage property.
 */
using System;

using etray_core;

namespace etray_core
{
    public class CanMessageSendEventArgs : EventArgs
    {
        public CanMessageSendEventArgs(CanMessage canMessage)
        {
            this.canMessage = canMessage;
        }

        private CanMessage canMessage;

        public CanMessage CanMessage
        {
            get { return canMessage; }
            set { canMessage = value; }
        }
    }
}
