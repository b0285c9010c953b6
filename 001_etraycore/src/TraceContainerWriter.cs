/*
 * Writes measurement traces into XML trace container files. addTrace puts Util.TraceData items on
 * a locked queue; the constructor gives the writer a random four-letter id and starts a thread
 * running process(), which writes each queued trace as a trace element under the trace path and
 * raises TraceFlushed after each one. Once RequestClose is called and the queue is empty, that
 * thread closes the file, moves it to the USB root and clears IsRunning. writeSingleXTRCFile and
 * writeAllRawFaultTracesIntoXTRCFile instead take traces from the same queue and write a file on
 * the USB root directly.
 */
using static etray_core.Analyze;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Threading;

namespace etray_core
{

public class TraceContainerWriter
{
// ----------- events --------------------------------------------
// ---------------------------------------------------------------
public delegate void TraceFlushedNotifier();

/// <summary>
/// Invoked on the worker thread after each trace is written and flushed, so handlers run on that
/// thread, not on the caller's.
/// </summary>
public TraceFlushedNotifier TraceFlushed = null;

// ----------- members -------------------------------------------
// ---------------------------------------------------------------
    private Queue<Util.TraceData> traceQueue = new Queue<Util.TraceData>();

    /// <summary>
    /// Both flags are guarded by runFlag_Lock: closeFlag asks process() to finish once the queue is
    /// empty, and isRunning reports whether process() is still working.
    /// </summary>
    private bool closeFlag = false;
    private bool isRunning = false;

    /// <summary>
    /// Four uppercase letters, used as the root element's id attribute and as the file name prefix.
    /// </summary>
    private char[] id;


// ----------- init/cleanup --------------------------------------
// ---------------------------------------------------------------
    private void setId()
    {
        Random random = new Random();
        id = new char[4];
        for (int i = 0; i < 4; i++)
        {
            // 26 * NextDouble() + 65 lies in [65, 91), so the floor gives char codes 65 to 90, the
            // letters 'A' to 'Z'; for example 0.5 gives 78, which is 'N'.
            id[i] = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
        }     
    }  

    public TraceContainerWriter()
    {
        setId();

        // The thread starts at once and is not a background thread, so it keeps the process alive
        // until RequestClose lets process() return.
        Thread t = new Thread(process);
        t.Start();
    }



// ----------- setter/getter -------------------------------------
// ---------------------------------------------------------------
    public char[] Id
    {
        get
        {
            return id;
        }
    }
    

// ----------- methods --------------------------------------------
// ----------------------------------------------------------------
    private static readonly Object traceQueue_Lock = new Object();
    /// <summary>
    /// Both locks are static, so every writer instance shares them.
    /// </summary>
    private static readonly Object runFlag_Lock = new Object();


    /// <summary>
    /// Thread-safe enqueue; process() writes traces in the order they were added.
    /// </summary>
    public void addTrace(Util.TraceData td)
    {
        lock (traceQueue_Lock)
        {
            traceQueue.Enqueue(td);
        }
    }

    /// <summary>
    /// Reads the count under the queue lock; the value can change as soon as the lock is released.
    /// </summary>
    public int Size()
    {
        int size;
        lock (traceQueue_Lock)
        {
            size = traceQueue.Count;
        }
        return size;
    }
 

    /// <summary>
    /// Only sets the flag; the worker finishes and moves the file later, so callers poll
    /// IsRunning() until it turns false.
    /// </summary>
    public void RequestClose()
    {
        lock (runFlag_Lock)
        {
            closeFlag = true;
        }
    }

    public bool IsRunning()
    {
        bool result;
        lock (runFlag_Lock)
        {
            result = isRunning;
        }
        return result;
    }

    /// <summary>
    /// Worker loop: while the queue is empty it polls every 100 ms, otherwise it writes one trace
    /// per pass. The closing and the move after the loop run after both a normal exit and an error.
    /// </summary>
    public void process()
    {
        // indicate running ...
        lock (runFlag_Lock) { isRunning = true; }

        XmlWriter writer = null;

        // get the id of the trace container
        int traceId = SettingsSingleton.getInstance().NextTraceId;

        // The file name is the id, a dash and the trace id, for example "KQZB-17.xtrc" for id KQZB
        // and trace id 17.
        string xtrcFile = string.Format("{0}-{1}.xtrc", new string(Id), traceId);

        try
        {
            string prefix = "xtrc";
            string ns = "http://etray.vendor.example/tracecontainer/v1.0";
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;


            // Without USB the method gives up before creating any file, and the catch below logs
            // the exception.
            if (!Util.isUsbAvailable())
            {
                throw new Exception("USB not available");
            }

            Settings _settings = SettingsSingleton.getInstance();

            writer = XmlWriter.Create(string.Format("{0}/{1}", _settings.TracePath, xtrcFile), settings);
            writer.WriteStartElement(prefix, "etray-tracecontainer", ns);
            writer.WriteStartAttribute("id");
            writer.WriteString(new string(Id));
            writer.WriteEndAttribute();

            while (true)
            {
                lock (runFlag_Lock)
                {
                    // The loop ends only when closing was requested and every queued trace has
                    // been written, so traces added before RequestClose still reach the file.
                    if (closeFlag && Size() < 1)
                    {
                        break;
                    }
                }

                // Other methods may also dequeue, so the count is checked again under the lock
                // before the Dequeue below.
                if (Size() > 0)
                {
                    Util.TraceData td = null;
                    lock (traceQueue_Lock)
                    {
                        if (traceQueue.Count > 0)
                        {
                            td = traceQueue.Dequeue();
                        }
                    }
                    if (td == null)
                    {
                        continue;
                    }

                    // Each trace becomes one element: the acquisition settings as attributes and
                    // the raw samples as hex text content.
                    writer.WriteStartElement(prefix, "trace", ns);
                    {
                        writer.WriteStartAttribute("gain");
                        writer.WriteString(td.GainIndex.ToString());
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("pulseWidth");
                        writer.WriteString(td.PulseWidthIndex.ToString());
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("stepWidth");
                        writer.WriteString(td.StepWidth.ToString());
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("length");
                        writer.WriteString(td.Count.ToString());
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("start");
                        writer.WriteString(td.StartFilled.ToString());
                        writer.WriteEndAttribute();

                        writer.WriteStartAttribute("verticalOffset");
                        writer.WriteString(td.VerticalOffset.ToString());
                        writer.WriteEndAttribute();

                        #region data block

                        StringBuilder traceBuilder = new StringBuilder();
                        for (int f = 0; f < td.TraceBuffer.Length; f++)
                        {
                            // Each buffer element is written as at least two uppercase hex digits
                            // with no separator, so the elements 10 and 255 give "0AFF".
                            traceBuilder.Append(string.Format("{0:X2}", td.TraceBuffer[f]));
                        }
                        writer.WriteString(traceBuilder.ToString());
                        #endregion  
                    }
                    writer.WriteEndElement();

                    // Flushing after every trace keeps the file on disk up to date with every
                    // trace written so far.
                    writer.Flush();

                    if (TraceFlushed != null)
                    {
                        TraceFlushed();
                    }

                }
                else
                {
                    // Empty queue: wait 100 ms before polling again instead of spinning.
                    Thread.Sleep(100);
                }
            }
        }
        catch (Exception ex)
        {
            TraceMonitor.WriteExeption(ex);
        }

        try
        {
            // Closes the root element opened before the loop, so even a container cut short by an
            // error is closed.
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
            // The finished file moves from the trace path to the USB root under the same name.
            File.Move(SettingsSingleton.getInstance().TracePath + "/" + xtrcFile, Util.getUsbRoot() + "/" + xtrcFile);
        }
        catch (Exception ex)
        {
            TraceMonitor.WriteExeption(ex);
        }

        // indicate not running ...
        lock (runFlag_Lock) { isRunning = false; }
    }

    /// <summary>
    /// Writes a container straight to the USB root holding at most the oldest queued trace, named
    /// from the id and a freshly taken trace id; with an empty queue the file holds only the root
    /// element.
    /// </summary>
    public void writeSingleXTRCFile()
    {

        XmlWriter writer = null;

        // lock the autoincrement enum at the beginning on saving
        int traceId = SettingsSingleton.getInstance().NextTraceId;

        try
        {

            string prefix = "xtrc";
            string ns = "http://etray.vendor.example/tracecontainer/v1.0";
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            writer = XmlWriter.Create(string.Format("{0}/{1}-{2}.xtrc", Util.getUsbRoot(), new string(Id), traceId), settings);
            writer.WriteStartElement(prefix, "etray-tracecontainer", ns);
            writer.WriteStartAttribute("id");
            writer.WriteString(new string(Id));
            writer.WriteEndAttribute();           

            // At most one trace is taken here; any others stay queued.
            if (Size() > 0)
            {
                Util.TraceData td = null;
                lock (traceQueue_Lock)
                {
                    td = traceQueue.Dequeue();
                }

                writer.WriteStartElement(prefix, "trace", ns);
                {
                    writer.WriteStartAttribute("gain");
                    writer.WriteString(td.GainIndex.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("pulseWidth");
                    writer.WriteString(td.PulseWidthIndex.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("stepWidth");
                    writer.WriteString(td.StepWidth.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("length");
                    writer.WriteString(td.Count.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("start");
                    writer.WriteString(td.StartFilled.ToString());
                    writer.WriteEndAttribute();
                    writer.WriteStartAttribute("verticalOffset");
                    writer.WriteString(td.VerticalOffset.ToString());
                    writer.WriteEndAttribute();
                    #region data block
                    StringBuilder traceBuilder = new StringBuilder();
                    for (int f = 0; f < td.TraceBuffer.Length; f++)
                    {
                        traceBuilder.Append(string.Format("{0:X2}", td.TraceBuffer[f]));
                    }
                    writer.WriteString(traceBuilder.ToString());
                    #endregion
                }
                writer.WriteEndElement();
                writer.Flush();
            }
        }
        catch (Exception ex)
        {
            TraceMonitor.WriteExeption(ex);
        }

        try
        {
            // Closes the root element after both success and error so the file ends well-formed
            // where the writer allows it.
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
        }
        catch (Exception ex)
        {
            TraceMonitor.WriteExeption(ex);
        }
    }



    // *****************************************************************
    // * writes all traces currently stored in the trace queue into
    // * a xtrc file without further processing
    // *****************************************************************
    public void writeAllRawFaultTracesIntoXTRCFile(String filename)
    {
        // Drains the whole queue into the given name plus ".xtrc" on the USB root; each trace gets
        // a tracenumber attribute counting from 0, so three queued traces get 0, 1 and 2.
        XmlWriter writer = null;

        // get the id of the trace container - not needed any more since unitserial number is available
        int traceId = SettingsSingleton.getInstance().NextTraceId;

        string xtrcFile = filename;

        try
        {
            string prefix = "xtrc";
            string ns = "http://etray.vendor.example/tracecontainer/v1.0";
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            int i = 0;

            writer = XmlWriter.Create(string.Format("{0}/{1}.xtrc", Util.getUsbRoot(), xtrcFile), settings);
            writer.WriteStartElement(prefix, "etray-tracecontainer", ns);
            writer.WriteStartAttribute("id");
            writer.WriteString(new string(Id));
            writer.WriteEndAttribute();

            // Loops until the queue is empty; traces added while the loop runs are also written.
            while (Size() > 0)
            {
                Util.TraceData td = null;
                lock (traceQueue_Lock)
                {
                    if (traceQueue.Count > 0)
                    {
                        td = traceQueue.Dequeue();
                    }
                }
                // Another thread may empty the queue between Size() and the lock; a null here ends
                // the drain.
                if (td == null)
                {
                    break;
                }

                writer.WriteStartElement(prefix, "trace", ns);
                {
                    writer.WriteStartAttribute("tracenumber");
                    writer.WriteString(i.ToString());
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("gain");
                    writer.WriteString(td.GainIndex.ToString());
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("pulseWidth");
                    writer.WriteString(td.PulseWidthIndex.ToString());
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("stepWidth");
                    writer.WriteString(td.StepWidth.ToString());
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("length");
                    writer.WriteString(td.Count.ToString());
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("start");
                    writer.WriteString(td.StartFilled.ToString());
                    writer.WriteEndAttribute();

                    writer.WriteStartAttribute("verticalOffset");
                    writer.WriteString(td.VerticalOffset.ToString());
                    writer.WriteEndAttribute();

                    #region data block

                    StringBuilder traceBuilder = new StringBuilder();
                    for (int f = 0; f < td.TraceBuffer.Length; f++)
                    {
                        traceBuilder.Append(string.Format("{0:X2}", td.TraceBuffer[f]));
                    }
                    writer.WriteString(traceBuilder.ToString());

                    #endregion
                }
                writer.WriteEndElement();

                writer.Flush();

                i++;
            }
        }
        catch (Exception ex)
        {
            TraceMonitor.WriteExeption(ex);
        }

        try
        {
            // Closes the root element and the file after both a complete drain and an error.
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
        }
        catch (Exception ex)
        {
            TraceMonitor.WriteExeption(ex);
        }

    }
  
}
}
