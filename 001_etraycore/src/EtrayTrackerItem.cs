/*
 * Holds one tracked item: its name, a long value, a timestamp and a standard time zone name kept
 * alongside it. The parameterless constructor allows setting the properties one by one.
 */
using System;

namespace etray_core
{
    public class EtrayTrackerItem
    {
        public EtrayTrackerItem(string item, long value, DateTime dt, string standardTimezoneName)
        {
            Item = item;
            Value = value;
            Timestamp = dt;
            StandardTimezoneName = standardTimezoneName;
        }

        public EtrayTrackerItem()
        {
        }

        public string Item { get; set; }
        public long Value { get; set; }
        public DateTime Timestamp { get; set; }
        public string StandardTimezoneName { get; set; }
    }
}
