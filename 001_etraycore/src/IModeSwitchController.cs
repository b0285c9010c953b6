namespace etray_core
{
    /// <summary>
    /// Starts a switch between Direct and ARM mode; completion is reported later through the
    /// matching ModeSwitchTrigger.
    /// </summary>
    public interface IModeSwitchController
    {
        void handle_switchToARM();

        void handle_switchToDirect();
    }
}
