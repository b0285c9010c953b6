namespace DutyCycle
{
    /// <summary>
    /// State of the duty cycle; None means no cycle is running.
    /// </summary>
    public enum DutyCycleFSMState
    {
        None,
        On,
        WaitForThumpComplete,
        Off
    }
}
