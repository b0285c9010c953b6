/*
 * Contract with paired calls to subscribe to and unsubscribe from the TDR transceiver.
 */
namespace etray_core.Capture
{
    public interface ITDRTransceiverSubscriber
    {
        void subscribeToTDRTransceiver();

        void unsubscribeFromTDRTransceiver();
    }
}
