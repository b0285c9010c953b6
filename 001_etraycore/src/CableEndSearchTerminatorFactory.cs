namespace etray_core
{
    public static class CableEndSearchTerminatorFactory
    {
        /// <summary>
        /// Multishot boards only have fixed range steps and get a terminator that also stops when
        /// the significant range stays about the same; the other listed boards stop on the range
        /// alone. Unlisted board types return null.
        /// </summary>
        public static ICableEndSearchTerminator createCableEndSearchTerminator(Const.CaptureBoardType pulseboard)
        {
            switch (pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return new LegacyCableEndSearchTerminator();
                case Const.CaptureBoardType.MULTISHOT:
                    return new MultishotCableEndSearchTerminator();
            }
            return null;
        }
    }
}
