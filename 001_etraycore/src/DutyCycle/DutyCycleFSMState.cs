namespace DutyCycle
{
    /// <summary>
    /// States of the duty cycle: None when not running, On while thumping is allowed,
    /// WaitForThumpComplete after the on time until the running thump ends, Off during the pause.
    /// </summary>
    public enum DutyCycleFSMState
    {
        None,
        On,
        WaitForThumpComplete,
        Off
    }
}
