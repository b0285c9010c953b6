namespace etray_core
{
    public static partial class Util
    {
        public static class Locate
        {
            /// <summary>
            /// Locating (arc reflection) needs the arm/direct switch in the ARM position.
            /// </summary>
            public static int ArmDirectPos
            {
                get { return Const.STATE_ARM_POS; }
            }
        }
    }
}
