namespace etray_core
{
    /// <summary>
    /// Sheath fault pinpointing with the capacitors in parallel, the low voltage stage, as used
    /// by units that thump on the sheath.
    /// </summary>
    public class ParallelSheathFaultCapStrategy : CommandActionStrategy
    {
        public Const.CAN_CMD getCommand()
        {
            return Const.CAN_CMD.CM_SwitchToParallel;
        }

        public Const.Action getAction()
        {
            return Const.Action.AC_SwitchingToPar;
        }

        /// <summary>
        /// The parallel position flag.
        /// </summary>
        public int getRequiredFlags()
        {
            return Const.STATE_PAR_POS;
        }
    }
}
