/*
 * Appends each notified item and value to a tracking list kept as XML on disk. Each notify call
 * first reloads the whole list from the file, then adds one entry stamped with the current time
 * and the standard time zone name, and rewrites the file. A missing or unreadable file gives an
 * empty list, so the stored history then restarts from the new entry. A single shared instance is
 * handed out through getInstance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace etray_core
{
    public class ETrayTrackingObserver : INotifyETrayItemObserver
    {
        static ETrayTrackingObserver _instance;

        /// <summary>
        /// Replaced on each load, and store adds to it, so store needs load to have run first;
        /// notify calls them in that order.
        /// </summary>
        List<EtrayTrackerItem> _etrayTrackerItemList;
        string _configPath;



        static object _lock = new object();

        public static ETrayTrackingObserver getInstance()
        {
            if (_instance == null)
            {
                lock (_lock)
                    _instance = new ETrayTrackingObserver();
            }
            return _instance;
        }
        readonly string _filename = "etray-tracking-item-list.xml";

        ETrayTrackingObserver()
        {

            // On Windows CE the file sits in a fixed program folder; on any other platform it sits
            // in the current working directory.
            _configPath = "WinCE".Equals(Environment.OSVersion.Platform.ToString()) ?
                 @"\FFSDISK\Program Files\etray\" : @".";
        }

        void load()
        {
            _etrayTrackerItemList = new List<EtrayTrackerItem>();
            XmlSerializer serializer = new XmlSerializer(_etrayTrackerItemList.GetType());

            try
            {
                using (System.IO.FileStream file = new System.IO.FileStream(System.IO.Path.Combine(_configPath, _filename),
                    System.IO.FileMode.Open))
                {


                _etrayTrackerItemList = serializer.Deserialize(file) as List<EtrayTrackerItem>;

                file.Close();
                }
            }
            catch (Exception ex)
            {
                TraceMonitor.WriteExeption(ex);

                // Any failure, including a missing file on first use, leaves an empty list and is
                // not passed on to the caller.
                _etrayTrackerItemList = new List<EtrayTrackerItem>();
            }
        }

        void store(string item, long value)
        {
            EtrayTrackerItem etrayTrackerItem = new EtrayTrackerItem(item, value, DateTime.Now, TimeZone.CurrentTimeZone.StandardName);
            _etrayTrackerItemList.Add(etrayTrackerItem);

            try
            {
                // CreateText truncates the file, so the whole list is written again on every call.
                using (System.IO.StreamWriter file = System.IO.File.CreateText(System.IO.Path.Combine(_configPath, _filename)))
                {
                    XmlSerializer serializer = new XmlSerializer(_etrayTrackerItemList.GetType());
                    serializer.Serialize(file, _etrayTrackerItemList);

                    file.Close();
                }
            }
            catch (Exception ex)
            {
                TraceMonitor.WriteExeption(ex);
            }

        }
        #region INotifyETrayItemObserver Members

        public void notify(string item, long value)
        {
            load();

            store(item, value);
        }

        #endregion
    }
}
