namespace etray_core
{
    /// <summary>
    /// States of the HV status symbol of a screen: None before the first HV state is known, Hidden
    /// when the screen hides it, Live while HV may be present, Grounded when the output is
    /// grounded.
    /// </summary>
    public enum HVStatusSymbolState
    {
        None,
        Hidden,
        Live,
        Grounded
    }
}
