namespace DutyCycle
{
    /// <summary>
    /// Triggers of the duty cycle state machine: Start begins the on time, the expiry events come
    /// from the duty cycle timers, ThumpComplete ends the last thump of an on time, Cancel stops
    /// the cycle.
    /// </summary>
    public enum DutyCycleFSMEvent
    {
        Start,
        OnTimeExpired,
        ThumpComplete,
        OffTimeExpired,
        Cancel
    }
}
