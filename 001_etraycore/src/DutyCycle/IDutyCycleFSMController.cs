namespace DutyCycle
{
    /// <summary>
    /// Handlers the duty cycle state machine calls when it enters a state; the controller starts
    /// and stops the timers and the thumping.
    /// </summary>
    public interface IDutyCycleFSMController
    {
        void handle_on();
        void handle_waitForThumpComplete();
        void handle_off();
        void handle_cancelled();
    }
}
