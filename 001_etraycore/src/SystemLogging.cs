/*
 * Collects text lines into Info and writes them to TraceMonitor. The base class appends each line
 * with a platform newline, and AddFormattedLine wraps it in the prefix and postfix a subclass
 * supplies. SystemTrackingLogging reads every counter from the tracker singleton and turns each
 * key into a readable label and value. It either adds them to Info under its header or returns
 * them as key-value pairs for display. The operating-time counter is converted before display;
 * other counters are shown as stored.
 */
using System;
using System.Collections.Generic;

namespace etray_core
{
    public abstract class SystemLogging
    {
        /// <summary>
        /// Starts as null; the first AddLine concatenates onto it, which C# treats as an empty
        /// string.
        /// </summary>
        protected virtual string Info { get; set; }
        protected virtual string Header { get { return ""; } }
        protected virtual string LinePrefix { get { return ""; } }
        protected virtual string LinePostfix { get { return ""; } }

        protected virtual void AddLine(string text)
        {
            Info += text + Environment.NewLine;
        }

        protected virtual void AddFormattedLine(string text)
        {
            AddLine(LinePrefix + text + LinePostfix);
        }

        /// <summary>
        /// The header argument is ignored here; the result is whatever AddLine has collected so
        /// far, or null if nothing was added.
        /// </summary>
        public virtual string GetInfo(string header)
        {
            return Info;
        }

        /// <summary>
        /// Passes the subclass's Header to the overridable GetInfo(string).
        /// </summary>
        public virtual string GetInfo()
        {
            return GetInfo(Header);
        }

        /// <summary>
        /// Writes the collected text and flushes right away.
        /// </summary>
        public virtual void AddToLog()
        {
            TraceMonitor.Write(Info);
            TraceMonitor.Flush();
        }

        public virtual void AddTextToLog(string text)
        {
            TraceMonitor.Write(text);
            TraceMonitor.Flush();
        }
    }

    public class SystemTrackingLogging : SystemLogging
    {
        protected override string Header { get { return "Tracking Information"; } }
        /// <summary>
        /// Six tabs and a dash indent each tracking line under the header.
        /// </summary>
        protected override string LinePrefix { get { return "\t\t\t\t\t\t\t- "; } }

        /// <summary>
        /// Builds one "label: value" line per tracker key, in the order keys() returns them; an
        /// empty tracker gives an empty list.
        /// </summary>
        private List<string> getTrackingInfoList()
        {
            List<string> trackingList = new List<string>();

            EtrayTracker t = etray_core.ETrayTrackerSingleton.getInstance();

            // iterate through each tracking data item
            string[] keys = t.keys();

            if (null != keys)
            {

                foreach (string k in keys)
                {
                    string s = null;
                    string header = null;
                    string header_override = null;

                    switch (k)
                    {
                        // Operating time is shown as the stored count divided by 30 and then by 2,
                        // with one decimal: a count of 7200 gives 120.0, and 50 gives 0.8.
                        case EtrayTracker.KEY_OPERATING_TIME:
                            header = "Operating time in hours";
                            double timePulses = Convert.ToDouble(t.currentvalue(k));
                            header_override = string.Format("{0:0.0}", ((timePulses / 30 / 2)));
                            break;
                        case EtrayTracker.KEY_CAN_CMD_RELEASESHOOT:
                            header = "Released shoots";
                            break;
                        case EtrayTracker.KEY_CAN_CMD_SWITCH_ARM_DIRECT:
                            header = "Switches ARM / Direct";
                            break;
                        case EtrayTracker.KEY_CAN_CMD_SWITCH_SERIAL_PARALLEL:
                            header = "Switches Serial / Parallel";
                            break;
                        case EtrayTracker.KEY_CAN_CMD_BACKFEED_SWITCH_CLOSE:
                            header = "Switches backfeed Open / Close";
                            break;
                        case EtrayTracker.KEY_CAP_SWITCH_CYCLES:
                            header = "Cap switch cycles";
                            break;
                        case EtrayTracker.KEY_MODE_SWITCH_CYCLES:
                            header = "Mode switch cycles";
                            break;
                    }


                    // Keys with no label of their own are shown under their raw name.
                    if (header == null)
                        header = k;

                    // Only operating time sets an override; every other key prints its raw counter
                    // value.
                    if (header_override == null)
                        s = string.Format("{0}", t.currentvalue(k));
                    else
                        s = header_override;

                    trackingList.Add(string.Format("{0}: {1}", header, s));
                }
            }

            return trackingList;
        }

        /// <summary>
        /// Gets Tracking Information as Key-Value pairs.
        /// </summary>
        /// <returns>List of KeyValuePairs of Type object, string.</returns>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<object, string>> GetTrackingInfoKVP()
        {
            // Each pair keeps the raw tracker key as its key, so callers can match entries against
            // the constants on EtrayTracker. Its value is the display text "Y;label;value", for
            // example "Y;Released shoots;12".
            List<System.Collections.Generic.KeyValuePair<object, string>> trackingList = new List<System.Collections.Generic.KeyValuePair<object, string>>();

            EtrayTracker t = etray_core.ETrayTrackerSingleton.getInstance();

            // iterate through each tracking data item
            string[] keys = t.keys();

            if (null != keys)
            {

                foreach (string k in keys)
                {
                    string s = null;
                    string header = null;
                    string header_override = null;

                    switch (k)
                    {
                        case EtrayTracker.KEY_OPERATING_TIME:
                            header = "Operating time in hours";
                            double timePulses = Convert.ToDouble(t.currentvalue(k));
                            header_override = string.Format("{0:0.0}", ((timePulses / 30 / 2)));
                            break;
                        case EtrayTracker.KEY_CAN_CMD_RELEASESHOOT:
                            header = "Released shoots";
                            break;
                        case EtrayTracker.KEY_CAN_CMD_SWITCH_ARM_DIRECT:
                            header = "Switches ARM / Direct";
                            break;
                        case EtrayTracker.KEY_CAN_CMD_SWITCH_SERIAL_PARALLEL:
                            header = "Switches Serial / Parallel";
                            break;
                        case EtrayTracker.KEY_CAN_CMD_BACKFEED_SWITCH_CLOSE:
                            header = "Switches backfeed Open / Close";
                            break;
                        case EtrayTracker.KEY_CAP_SWITCH_CYCLES:
                            header = "Cap switch cycles";
                            break;
                        case EtrayTracker.KEY_MODE_SWITCH_CYCLES:
                            header = "Mode switch cycles";
                            break;
                    }

                    if (header == null)
                        header = k;

                    if (header_override == null)
                        s = string.Format("{0}", t.currentvalue(k));
                    else
                        s = header_override;

                    // y = always visible, n = Only Admin
                    KeyValuePair<object, string> keyval = new KeyValuePair<object, string>(k, string.Format("Y;{0};{1}", header, s));
                    trackingList.Add(keyval);
                }
            }

            return trackingList;
        }


        /// <summary>
        /// Ignores the header argument and adds this.Header, then one formatted line per counter,
        /// to Info. Info is not reset first, so a second call appends a second copy of the block.
        /// </summary>
        public override string GetInfo(string header)
        {

            List<string> trackingInfo = getTrackingInfoList();
            if (null != trackingInfo)
            {
                AddLine(this.Header + ": ");
                foreach (string s in trackingInfo)
                {
                    AddFormattedLine(s);
                }
            }

            return Info;
        }
    }
}
