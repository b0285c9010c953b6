namespace etray_core
{
    /// <summary>
    /// A switching command, the action the unit reports while it runs, and the state flags that
    /// show it has completed.
    /// </summary>
    public interface CommandActionStrategy
    {
        Const.CAN_CMD getCommand();

        Const.Action getAction();

        /// <summary>
        /// Flag mask that is fully set once the switch is in position.
        /// </summary>
        int getRequiredFlags();
    }
}
