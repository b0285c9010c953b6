namespace etray_core
{
    /// <summary>
    /// Something that puts command messages on the bus to the control board.
    /// </summary>
    public interface IMessageTransmitter
    {
        /// <summary>
        /// Sends the message. Returns the CAN identifier it went out with, or -1 when it could not
        /// be sent.
        /// </summary>
        int sendMessage(CanMessage message);
    }
}
