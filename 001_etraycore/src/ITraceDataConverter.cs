using System.Collections.Generic;
using Util;

namespace etray_core
{
    public interface ITraceDataConverter
    {
        /// <summary>
        /// Converts trace samples to a list of ints, shifted by verticalOffset.
        /// </summary>
        List<int> convertTrace(TraceData td, int verticalOffset);
    }
}
