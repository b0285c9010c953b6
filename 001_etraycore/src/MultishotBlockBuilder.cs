/*
 * Assembles fixed-size blocks from a stream of data frames. Each AddFrame appends the first 8
 * bytes of a frame to an internal buffer. When the buffer fills, it is wrapped into a
 * MultishotBlock, cleared for the next block, and BlockAvailable fires. GetResult returns the most
 * recently completed block until the next full block replaces it.
 */
using System;

namespace etray_core
{
    public class MultishotBlockBuilder : IMultishotBlockSource
    {
        protected byte[]        _buffer;
        protected int           _bufferSize;
        protected int           _bufferIndex;
        protected MultishotBlock _msBlock;

        public event EventHandler BlockAvailable;

        public MultishotBlockBuilder(int bytesPerBlock)
        {
            // bytesPerBlock must be a multiple of 8 so that a frame ends exactly at the buffer's
            // end; 64 bytes, for example, completes a block every 8 frames.
            _bufferSize     = bytesPerBlock;
            _buffer       = new byte[_bufferSize];
            Array.Clear(_buffer, 0, _bufferSize);
            _bufferIndex  = 0;
        }

        public void AddFrame(byte[] dataFrame)
        {
            // Each frame must hold at least 8 bytes; any bytes after the eighth are ignored.
            for (int index = 0; index < 8; index++)
            {
                _buffer[_bufferIndex] = dataFrame[index];
                _bufferIndex++;
            }

            if (_bufferIndex == _bufferSize)
            {
                _msBlock = new MultishotBlock(_buffer);
                _bufferIndex = 0;
                Array.Clear(_buffer, 0, _bufferSize);
                OnBlockAvailable();
            }
        }

        public int BlockSizeBytes { get { return _bufferSize; } }


        protected void OnBlockAvailable()
        {
            if (BlockAvailable != null)
            {
                BlockAvailable(this, new EventArgs());
            }
        }

        #region IMultishotBlockSource Members

        public MultishotBlock GetResult()
        {
            return _msBlock;
        }

        #endregion
    }
}
