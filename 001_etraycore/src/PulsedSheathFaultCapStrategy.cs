/*
 * Pairs the cap-bypass command with the switching-to-no-cap action and a fixed required-flags
 * value.
 */
using System;

namespace etray_core
{
    public class PulsedSheathFaultCapStrategy : CommandActionStrategy
	{
		public Const.CAN_CMD getCommand()
		{
			return Const.CAN_CMD.CM_SwitchToCapBypass;
		}
		
		public Const.Action getAction()
		{
			return Const.Action.AC_SwitchingToNoCap;
		}
		
		public int getRequiredFlags()
		{
			return 65536;
		}
	}
}
