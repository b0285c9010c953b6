/*
 * Turns the blocks of a multishot block source into event args that mark the last block of each
 * trace, counting the trace's samples down by the block size in bytes and raising
 * BlockArgsAvailable for every block; listeners then fetch the args with GetResult.
 */
using System;
using System.Windows.Forms;

namespace etray_core
{
    public class MultishotBlockArgsBuilder : IMSBlockEventArgsSource
    {
        protected int _samplesPerTrace;
        protected int _samplesRemaining;
        protected IMultishotBlockSource _msBlockSource;
        protected int _blockSizeBytes;
        protected MultishotBlockEventArgs _msBlockEventArgs;

        public MultishotBlockArgsBuilder(int samplesPerTrace, IMultishotBlockSource msBlockSource)
        {
            _samplesPerTrace = samplesPerTrace;
            _samplesRemaining = _samplesPerTrace;
            _msBlockSource = msBlockSource;
            // Subscribes at construction, so every block the source raises afterwards is counted.
            _msBlockSource.BlockAvailable += new EventHandler(handle_BlockAvailable);
            _blockSizeBytes = _msBlockSource.BlockSizeBytes;
        }

        public int SamplesPerTrace
        {
            get 
            {
                return _samplesPerTrace; 
            }
            set 
            {
                // Values of 0 or less are ignored; a new value takes effect from the next trace
                // on, since the running count is not reset here.
                if (value > 0)
                {
                    _samplesPerTrace = value;
                }
            }
        }

        public event EventHandler BlockArgsAvailable;

        protected void handle_BlockAvailable(object sender, EventArgs ea)
        {
            MultishotBlock msBlock = _msBlockSource.GetResult();
            // With 1024 samples per trace and 256-byte blocks, the fourth block brings the count
            // to 0 and is wrapped as the last; the count then restarts for the next trace.
            _samplesRemaining -= _blockSizeBytes;
            if (_samplesRemaining > 0)
            {
                _msBlockEventArgs = new MultishotBlockEventArgs(msBlock);
            }
            else
            {
                _msBlockEventArgs = new MultishotLastBlockEventArgs(msBlock);
                _samplesRemaining = _samplesPerTrace;
            }
            OnBlockArgsAvailable();
        }

        protected void OnBlockArgsAvailable()
        {
            if (this.BlockArgsAvailable != null)
            {
                this.BlockArgsAvailable(this, new EventArgs());
            }
        }

        public MultishotBlockEventArgs GetResult()
        {
            return _msBlockEventArgs;
        }
    }
}
