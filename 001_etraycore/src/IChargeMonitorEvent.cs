namespace etray_core
{
    /// <summary>
    /// Receiver of charging events; implemented by the charge monitor state machine.
    /// </summary>
    public interface IChargeMonitorEvent
    {
        void Event(ChargingEvent trigger);
    }
}
