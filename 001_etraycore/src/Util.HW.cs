namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Questions about the last state the tray reported to the hardware controller: its
        /// position flags (Const.STATE_*) and whether it takes a command now.
        /// </summary>
        public static class HW
        {
            /// <summary>
            /// True when the tray is idle (no action running) and in a state that accepts a
            /// switching command; false while no state has been reported yet.
            /// </summary>
            public static bool isReadyForCommand()
            {
                IOBoard.State state = HardwareControllerSingleton.getInstance().State;
                if (state == null || state.Action != Const.Action.AC_NONE)
                {
                    return false;
                }
                switch (state.HVState)
                {
                    case Const.HVState.ST_MALFUNCTION:
                    case Const.HVState.ST_DANGER:
                    case Const.HVState.ST_NONE:
                    case Const.HVState.ST_POWERED_UP:
                        return false;
                    default:
                        return true;
                }
            }

            /// <summary>
            /// True while the tray waits for the nominal (reference voltage) command after HV
            /// was switched on; it takes commands in this state too.
            /// </summary>
            public static bool isReadyForNominal()
            {
                IOBoard.State state = HardwareControllerSingleton.getInstance().State;
                return state != null && state.Action == Const.Action.AC_WaitingForNominal;
            }

            /// <summary>
            /// True when all of the given flag bits are set in the last reported flags.
            /// </summary>
            public static bool flagsAreSet(int flags)
            {
                return (HardwareControllerSingleton.getInstance().Flags & flags) == flags;
            }

            /// <summary>
            /// True when at least one of the given flag bits is missing.
            /// </summary>
            public static bool flagsNotSet(int flags)
            {
                return !flagsAreSet(flags);
            }
        }
    }
}
