/*
 * Describes the switch into ARM mode as a command action: it requires flag value 2, reports
 * AC_SwitchingToARM and sends CM_SwitchToARM.
 */
using System;
using static etray_core.Util;

namespace etray_core
{
    public class BurnARMModeSwitchStrategy : CommandActionStrategy
    {
        public int getRequiredFlags()
        {
            return 2;
        }

        public Const.Action getAction()
        {
            return Const.Action.AC_SwitchingToARM;
        }

        public Const.CAN_CMD getCommand()
        {
            return Const.CAN_CMD.CM_SwitchToARM;
        }
    }
}
