namespace etray_core
{
        /******************************************************************************
         * Class : MultishotBlock
         *
         * Purpose: This class represents a multisot block carrying all received traces of a this block.
         * mainly intended for debugging functionality.
         * 
         ******************************************************************************
         */

    public class MultishotBlock
    {
        protected byte[] _data; // contains one complete multishot block.

        /// <summary>
        /// Keeps its own copy of the bytes, so later changes to the caller's array do not affect
        /// this block; a null argument throws NullReferenceException.
        /// </summary>
        public MultishotBlock(byte[] multishotData)
        {
            _data = new byte[multishotData.Length];
            for (int i = 0; i < multishotData.Length; i++)
            {
                _data[i] = multishotData[i];
            }
        }

        /// <summary>
        /// Returns the internal array itself, so callers can change the stored block.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }
    }
}
