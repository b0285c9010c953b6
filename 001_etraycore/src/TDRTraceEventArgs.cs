using System;
using System.Linq;

using static etray_core.IOBoard;

namespace etray_core
{
    /// <summary>
    /// describes the event that is fired when the etray receives a tdr trace from the etray-tdr board
    /// </summary>
    public class TDRTraceEventArgs : EventArgs
    {
        /// <summary>
        /// The TDR block as received from the TDR board.
        /// </summary>
        private TDRBlock tdrTrace;

        public TDRBlock TDRTrace
        {
            get { return tdrTrace; }
            set { tdrTrace = value; }
        }

    }
}
