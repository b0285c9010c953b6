/*
 * Describes the switch into direct mode as a command action: it requires flag value 4, reports
 * AC_SwitchingToDirect and sends CM_SwitchToDirect.
 */
using System;
using static etray_core.Util;

namespace etray_core
{
    public class BurningModeSwitchStrategy : CommandActionStrategy
    {
        public int getRequiredFlags()
        {
            return 4;
        }

        public Const.Action getAction()
        {
            return Const.Action.AC_SwitchingToDirect;
        }

        public Const.CAN_CMD getCommand()
        {
            return Const.CAN_CMD.CM_SwitchToDirect;
        }
    }
}
