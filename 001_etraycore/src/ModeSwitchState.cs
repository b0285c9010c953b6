/*
 * States of a mode switch; None comes first, so it is the default value.
 */
namespace etray_core
{
    public enum ModeSwitchState
    {
        None,
        Direct,
        ARM,
        Stopped
    }
}
