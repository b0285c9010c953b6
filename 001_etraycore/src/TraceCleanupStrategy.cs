/*
 * Keeps at most the configured number of traces, deleting those that sort first by id.
 */
using System;
using System.Collections.Generic;

namespace etray_core
{
    public class TraceCleanupStrategy
    {
        protected string _tracePath;

        /// <summary>
        /// maxTraces isn't stored; cleanup reads the limit from settings on every call.
        /// </summary>
        public TraceCleanupStrategy(string tracePath, int maxTraces)
        {
            _tracePath = tracePath;

        }

        public void cleanup()
        {
            int maxTraces = SettingsSingleton.getInstance().MaxTraces;
            List<Util.TraceInfo> avaiableTraces = Util.readAvailableTraceInformations();

            avaiableTraces.Sort(Util.CompareTraceInfoById);

            // E.g. 12 traces with a limit of 10 remove the first two in sorted order.
            if (avaiableTraces.Count > maxTraces)
            {
                for (int i = 0; i < (avaiableTraces.Count - maxTraces); i++)
                {
                    Util.removeTrace(avaiableTraces[i]);
                }
            }


        }


    }
}
