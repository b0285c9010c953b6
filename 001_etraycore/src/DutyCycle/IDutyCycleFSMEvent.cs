namespace DutyCycle
{
    /// <summary>
    /// Receiver of duty cycle events; implemented by the state machine.
    /// </summary>
    public interface IDutyCycleFSMEvent
    {
        void Event(DutyCycleFSMEvent trigger);
    }
}
