namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Fixed hardware rules of the measuring methods.
        /// </summary>
        public static class Rules
        {
            public static class Thumping
            {
                /// <summary>
                /// Thumping always uses the full HVPS range (Const.STATE_HVPS_FR); the low range
                /// cannot deliver the surge energy.
                /// </summary>
                public static int RequiredHVPSFlags
                {
                    get { return Const.STATE_HVPS_FR; }
                }
            }
        }
    }
}
