namespace etray_core
{
    public static partial class Util
    {
        public static class ICE
        {
            /// <summary>
            /// ICE couples the surge directly: the arm/direct switch must report the direct
            /// position.
            /// </summary>
            public static int ArmDirectPos
            {
                get { return Const.STATE_DIRECT_POS; }
            }
        }
    }
}
