namespace DutyCycle
{
    /// <summary>
    /// Receiver of duty cycle events; the state machine takes them and moves to its next state.
    /// </summary>
    public interface IDutyCycleFSMEvent
    {
        void Event(DutyCycleFSMEvent trigger);
    }
}
