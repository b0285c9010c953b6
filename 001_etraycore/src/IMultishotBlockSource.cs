using System;

namespace etray_core
{
    /// <summary>
    /// Produces multishot blocks of a fixed byte size and announces each completed block.
    /// </summary>
    public interface IMultishotBlockSource
    {
        /// <summary>
        /// Raised each time a block is complete; GetResult then returns that block.
        /// </summary>
        event EventHandler BlockAvailable;

        int BlockSizeBytes { get; }

        MultishotBlock GetResult();
    }
}
