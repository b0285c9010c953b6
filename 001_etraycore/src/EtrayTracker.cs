/*
 * Keeps named long counters in memory, saves them to an XML file and reads them back. increase and
 * setValue change the dictionary under m_Lock and set the change flag. A one-minute UI timer and
 * shutdown both call check, which runs store only when that flag is set. store writes a temp file
 * and then rotates it into etray-tracker.xml, keeping the previous file as a backup. load fills
 * the dictionary through the nested stack-based parse handler, and registered observers hear only
 * of values set to zero.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using etray_core.parser;
namespace etray_core {
  public class EtrayTracker {
    public const string KEY_OPERATING_TIME = "operating.time";
    public const string KEY_CAN_CMD_BACKFEED_SWITCH_CLOSE = "can.cmd.switch.backfeed.close";
    public const string KEY_CAN_CMD_RELEASESHOOT = "can.cmd.releaseshoot";
    public const string KEY_CAN_CMD_SWITCH_ARM_DIRECT = "can.cmd.switch.toarmdirect";
    public const string KEY_CAN_CMD_SWITCH_SERIAL_PARALLEL = "can.cmd.switch.toserialparallel";
    public const string KEY_CAP_SWITCH_CYCLES = "cap.switch.cycles";
    public const string KEY_MODE_SWITCH_CYCLES = "mode.switch.cycles";

    /// <summary>
    /// Parse callbacks build objects on a stack. The root element pushes the result list, each item
    /// element pushes an Item that its attributes fill in, and closing an item pops it and adds it
    /// to the list beneath. Other element names are ignored.
    /// </summary>
    class EtrayTrackerFileParser : XmlParserHandler {
      public class Item {
        public string Key { get; set; }
        public long Value { get; set; }
      }

      private Stack<Object> os = new Stack<Object>();
      private List<Item> itemList;
      /// <summary>
      /// Stays null until the root element has closed, which load checks before copying.
      /// </summary>
      public List<Item> Items {
        get { return itemList; }
      }


      public void startElement(string name) {
        switch (name) {
          case "etray:etray-tracker": {
            os.Push(new List<Item>());
          }
            break;
          case "etray:item": {
            os.Push(new Item());
          }
            break;
          default:
            break;
        }
      }
      public void endElement(string name) {
        switch (name) {
          case "etray:etray-tracker": {
            itemList = (List<Item>)os.Pop();
          }
            break;
          case "etray:item": {
            Item i = (Item)os.Pop();
            ((List<Item>)os.Peek()).Add(i);
          }
            break;
          default:
            break;
        }
      }

      public void elementContent(string name, string content) {
      }
      public void attribute(string name, string attributeName, string content) {
        if (name.Equals("etray:item")) {
          // Attributes go to the Item on top of the stack, so they must arrive after that item's
          // startElement. A non-numeric value makes long.Parse throw a FormatException, and other
          // attribute names are skipped.
          if (attributeName.Equals("key")) {
            ((Item)os.Peek()).Key = content;
          } else if (attributeName.Equals("value")) {
            ((Item)os.Peek()).Value = long.Parse(content);
          }
        }
      }
    }

    /// <summary>
    /// store writes with this namespace and prefix, and the parse handler matches the prefixed
    /// element names, such as etray:item.
    /// </summary>
    private const string NAMESPACE = "http://etray.tracker.example/tracker/v1.0";
    private const string PREFIX = "etray";
    private static EtrayTracker m_Instance;
    /// <summary>
    /// Guards map and the change flag in increase, setValue, check and store.
    /// </summary>
    private static readonly object m_Lock = new object();
    private static readonly object nextTraceId_Lock = new object();

    private Dictionary<string, long> map = new Dictionary<string, long>();
    private Timer timer;
    private string configPath;
    /// <summary>
    /// Set by every write to map and cleared by a successful store; while it is false, check writes
    /// nothing.
    /// </summary>
    private bool change;

	/// <summary>
	/// List to hold all observers interested in nofifications
	/// of tracking data items.
	/// </summary>
	private List<INotifyETrayItemObserver> _etrayItemObserverList;

    public EtrayTracker() {
      // On Windows CE the tracker file lives in a fixed flash folder; elsewhere it goes to the
      // current working directory.
      configPath = "WinCE".Equals(Environment.OSVersion.Platform.ToString()) ? @"\FFSDISK\Program Files\etray\" : ".";
      timer = new Timer();
      // A Windows Forms timer raises Tick on the thread running the message loop, so every 60 000
      // ms the data is saved there if anything changed.
      timer.Tick += delegate(object sender, EventArgs ea) {
        check();
      };
      timer.Interval = (60 * 1000);
      timer.Enabled = true;
	  _etrayItemObserverList = new List<INotifyETrayItemObserver>();
    }

    public void increase(string key) {
      lock (m_Lock) {
        // A key seen for the first time starts at 1, so after three calls its value is 3.
        if (false == map.ContainsKey(key)) {
          map.Add(key, 1);
        } else {
          map[key] = map[key] + 1;
        }
        change = true;
      }
    }

    public void setValue(string key, long value) {
      lock (m_Lock) {
		  // Observers are told only when a key is set to zero. They are called before the map
		  // holds the new value, while m_Lock is held.
		  if(value == 0)
			  foreach(INotifyETrayItemObserver o in _etrayItemObserverList)
				  o.notify(key, value);
        if (false == map.ContainsKey(key)) {
          map.Add(key, value);
        } else {
          map[key] = value;
        }
        change = true;
      }
    }

    public long currentvalue(string key) {
      // Unknown keys read as 0, the same as a key stored with 0.
      if (false == map.ContainsKey(key)) {
        return 0;
      }
      return map[key];
    }

    public string[] keys() {
      // Returns null rather than an empty array when nothing is tracked, so callers must check for
      // null; the array is a copy of the key set.
      if (map.Count > 0) {
        return (new List<string>(map.Keys)).ToArray();
      } else {
        return null;
      }
    }


    private void check() {
      lock (m_Lock) {
        // Called from the timer and from shutdown; without pending changes nothing is written.
        if (false == change) {
          return;
        }
        store();
      }
    }

    /// <summary>
    /// Saves any pending changes immediately instead of waiting for the next timer tick.
    /// </summary>
    public void shutdown() {
      check();
    }

    public void store() {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.Encoding = System.Text.Encoding.UTF8;
      XmlWriter writer = null;
      try {
        // Data goes to a temporary file first, so a failed write leaves the existing
        // etray-tracker.xml in place.
        writer = XmlWriter.Create(configPath + "/etray-tracker.tmp.xml", settings);
        writer.WriteStartElement(PREFIX, "etray-tracker", NAMESPACE);
        // The flag is cleared in the same locked section that copies the map, so a later increase
        // or setValue sets it again and is saved on a later run.
        lock (m_Lock) {
          foreach (string k in map.Keys) {
            writer.WriteStartElement(PREFIX, "item", NAMESPACE);
            writer.WriteStartAttribute("key");
            writer.WriteValue(k);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("value");
            writer.WriteValue(map[k]);
            writer.WriteEndAttribute();
            writer.WriteEndElement();
          }
          change = false;
        }
        writer.WriteEndElement();
        writer.Flush();
      } catch ( Exception e ) {
        TraceMonitor.Write(e.StackTrace);
        // A failed write marks the data as changed again so the next timer tick retries, and the
        // file rotation below is skipped.
        change = true;
        return;
      } finally {
        try {
          writer.Close();
        } catch (Exception) {
        }
      }
      try {
        // Rotation drops the old backup, moves the current file to the backup name, then moves the
        // temp file into place; errors here are swallowed.
        FileInfo bakfile = new FileInfo(Path.Combine(configPath, "etray-tracker.bak.xml"));
        if (bakfile.Exists) {
          bakfile.Delete();
        }
        FileInfo tmpfile = new FileInfo(Path.Combine(configPath, "etray-tracker.tmp.xml"));
        FileInfo cfgfile = new FileInfo(Path.Combine(configPath, "etray-tracker.xml"));
        if (tmpfile.Exists) {
          if (cfgfile.Exists) {
            cfgfile.MoveTo(Path.Combine(configPath, "etray-tracker.bak.xml"));
          }
          tmpfile.MoveTo(Path.Combine(configPath, "etray-tracker.xml"));
          if (cfgfile.Exists) {
            cfgfile.Delete();
          }
        }
      } catch (Exception) {
      }
    }

    public void load() {
      try {
        XmlParser parser = new XmlParser();
        EtrayTrackerFileParser etp = new EtrayTrackerFileParser();
        // A missing or unreadable file or a parse failure ends in the outer catch, leaving map
        // with whatever was already added.
        using (StreamReader r = new StreamReader(Path.Combine(configPath, "etray-tracker.xml"), System.Text.Encoding.UTF8)) {
        parser.parse(r, etp, false);
        if (etp.Items != null) {
          foreach (EtrayTrackerFileParser.Item item in etp.Items) {
		        // Dictionary.Add throws on a repeated key, so the first value in the file wins and
		        // later duplicates are skipped; keys already in map keep their current value.
		        try {
		      		map.Add(item.Key, item.Value);
		        } catch ( Exception ) {
		        }
          }
        }
        r.Close();
        }
      } catch (Exception) {
      }
    }
	  public void addItemObserver(INotifyETrayItemObserver observer)
	  {
		  // Adding the same observer twice has no effect, so it is notified once per zero write.
		  if(!_etrayItemObserverList.Contains(observer))
			  _etrayItemObserverList.Add(observer);
	  }

	  public void removeItemObserver(INotifyETrayItemObserver observer)
	  {
		  if( _etrayItemObserverList.Contains(observer)) 
			  _etrayItemObserverList.Remove(observer);
	  }
  }
}
