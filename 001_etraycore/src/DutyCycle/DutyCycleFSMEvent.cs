namespace DutyCycle
{
    /// <summary>
    /// Events that drive DutyCycleFSM: Start begins the cycle, the timer expiries and the thump
    /// completion move it on, Cancel ends it.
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
