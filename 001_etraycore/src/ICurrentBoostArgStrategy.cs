namespace etray_core
{
    /// <summary>
    /// Supplies the current boost argument byte of the burn command.
    /// </summary>
    public interface ICurrentBoostArgStrategy
    {
        byte getCurrentBoostArg();
    }
}
