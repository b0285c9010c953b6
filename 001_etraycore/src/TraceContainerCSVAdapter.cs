/*
 * Turns a trace container into CSV text, one line at a time. GetHeaders yields the column names,
 * and GetDataRow yields the samples for one index. Both walk the traces in the same order: well,
 * fault, each raw fault, optimal, then secondary. Both skip any trace that is null or empty, so
 * headers and rows must come from the same container state or the columns misalign. Every field,
 * including the last, ends with a comma. The TdrTrace and Raw fault names match what
 * TraceContainerReader looks for.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static etray_core.Util;

namespace etray_core
{
    public class TraceContainerCSVAdapter
    {
        public String GetHeaders(ITraceContainer tcInterface)
        {
            StringBuilder sb = new StringBuilder();
            if (isNotNullOrEmpty(tcInterface.PrimaryWellTrace))
            {
                sb.Append("TdrTrace,");
            }
            if (isNotNullOrEmpty(tcInterface.FaultTrace))
            {
                sb.Append("FaultTrace,");
            }
            if (isNotNullOrEmpty(tcInterface.RawFaultTraceList))
            {
                sb.Append(buildRawFaultTraceHeaders(tcInterface.RawFaultTraceList));
            }
            if (isNotNullOrEmpty(tcInterface.OptimalFaultTrace))
            {
                sb.Append("Comp1,");
            }
            if (isNotNullOrEmpty(tcInterface.SecondaryFaultTrace))
            {
                sb.Append("Comp2,");
            }
            return sb.ToString();
        }

        public String GetDataRow(ITraceContainer tcInterface, int rowIndex)
        {
            // Indices out of range yield an empty string, e.g. -1 or PrimaryWellTrace.Count.
            if (rowIndex < 0)
            {
                return String.Empty;
            }
            // The row count follows the well trace, so PrimaryWellTrace must be non-null here, and
            // the other traces must hold at least that many samples or indexing throws.
            if (rowIndex >= tcInterface.PrimaryWellTrace.Count)
            {
                return String.Empty;
            }
            
            StringBuilder sb = new StringBuilder();
            if (isNotNullOrEmpty(tcInterface.PrimaryWellTrace))
            {
                sb.Append(GetTraceSampleString(tcInterface.PrimaryWellTrace, rowIndex));
            }
            if (isNotNullOrEmpty(tcInterface.FaultTrace))
            {
                sb.Append(GetTraceSampleString(tcInterface.FaultTrace, rowIndex));
            }
            if (isNotNullOrEmpty(tcInterface.RawFaultTraceList))
            {
                sb.Append(GetTraceSampleString(tcInterface.RawFaultTraceList, rowIndex));
            }
            if (isNotNullOrEmpty(tcInterface.OptimalFaultTrace))
            {
                sb.Append(GetTraceSampleString(tcInterface.OptimalFaultTrace, rowIndex));
            }
            if (isNotNullOrEmpty(tcInterface.SecondaryFaultTrace))
            {
                sb.Append(GetTraceSampleString(tcInterface.SecondaryFaultTrace, rowIndex));
            }
            return sb.ToString();
        }

        protected String GetTraceSampleString(List<TraceData> tdList, int sampleIndex)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tdList.Count; i++)
            {
                // Writes one field per raw trace in list order, which matches the headers built by
                // buildRawFaultTraceHeaders.
                sb.Append(tdList[i].TraceBuffer[sampleIndex] + ",");
            }
            return sb.ToString();
        }

        protected String GetTraceSampleString(TraceData td, int sampleIndex)
        {
            return Convert.ToString(td.TraceBuffer[sampleIndex]) + ",";
        }

        protected bool isNotNullOrEmpty(TraceData td)
        {
            // A trace with Count 0 is treated like null and gets neither a header nor a column.
            return td != null && td.Count != 0;
        }

        protected bool isNotNullOrEmpty(List<TraceData> tdList)
        {
            return tdList != null && tdList.Count != 0;
        }

        protected String buildRawFaultTraceHeaders(List<TraceData> tdList)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tdList.Count; i++)
            {
                // Numbering starts at 1: a list of 3 gives "Raw fault trc 1 of 3" through "Raw
                // fault trc 3 of 3".
                sb.Append("Raw fault trc " + (i + 1) + " of " + tdList.Count + ",");
            }
            return sb.ToString();
        }

    }
}
