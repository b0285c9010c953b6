/*
 * Writes a captured measurement to a versioned binary trace file and reads such files back. save
 * builds a TraceInfo from the constructor values, writes it through writeHeader and writeData,
 * then hands the same container to the CSV saver and the trace cleanup. readHeader, readData,
 * readTrace and readSetup mirror the writers field by field, so a change on one side must be made
 * on the other. stateLock guards currentState and traceInfo, the only values shared between the
 * saving thread and the polling screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using etray_core.Capture;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Stores a measurement in the trace memory: the trace container, the capture setup and
        /// the plotter setup go into one binary trace file ETRAY_nnnnnn.trc in the trace folder
        /// (nnnnnn from Settings.NextTraceId), next to the CSV export of the capture board's
        /// saver. save runs on a worker thread; the screen polls CurrentState and then shows
        /// getTraceInfo().FileName. Not to be confused with the top-level TraceContainerWriter,
        /// which streams raw traces into an XML container on the USB stick.
        /// </summary>
        public class TraceContainerWriter
        {
            public enum State
            {
                /// <summary>
                /// Created; save has not finished yet (a save is pending as soon as the writer
                /// exists, so a poll before the thread starts does not read as finished).
                /// </summary>
                RUNNING,
                /// <summary>
                /// Set only after the file, the CSV export and the cleanup have all completed, and
                /// together with traceInfo.
                /// </summary>
                FINISH_SUCCESSFUL,
                /// <summary>
                /// Set for any exception thrown inside save, from a missing container through file
                /// access to the CSV saver or the cleanup; traceInfo then stays null.
                /// </summary>
                FINISH_WITH_ERROR
            }

            /// <summary>
            /// First bytes of a trace file.
            /// </summary>
            private static readonly byte[] MAGIC = new byte[] { (byte)'E', (byte)'T', (byte)'R', (byte)'C' };

            /// <summary>
            /// Layout version written after the magic; readers refuse other versions.
            /// </summary>
            private const int FORMAT_VERSION = 1;

            /// <summary>
            /// Set once in the constructor and read by save; the writer never copies them, so later
            /// changes made by the caller to the container or the setup can end up in the file.
            /// </summary>
            private readonly TraceContainer traceContainer;
            private readonly byte gainIndex;
            private readonly byte delayTime;
            private readonly byte pulseWidthIndex;
            private readonly double zeroPoint;
            private readonly bool savedAutomatically;
            private readonly GraphicalTracePlotter.Setup plotterSetup;

            /// <summary>
            /// Guards currentState and traceInfo, which save writes on the worker thread while
            /// CurrentState and getTraceInfo are read from the screen.
            /// </summary>
            private readonly object stateLock = new object();
            private State currentState = State.RUNNING;
            /// <summary>
            /// Stays null until a save succeeds, so a caller must check for FINISH_SUCCESSFUL
            /// before using it.
            /// </summary>
            private TraceInfo traceInfo;

            /// <summary>
            /// Takes the container as it is; pass a clone when the screen keeps capturing into
            /// it while the save runs.
            /// </summary>
            public TraceContainerWriter(TraceContainer traceContainer, byte gainIndex, byte delayTime, byte pulseWidthIndex,
                double zeroPoint, bool savedAutomatically, GraphicalTracePlotter.Setup plotterSetup)
            {
                this.traceContainer = traceContainer;
                this.gainIndex = gainIndex;
                this.delayTime = delayTime;
                this.pulseWidthIndex = pulseWidthIndex;
                this.zeroPoint = zeroPoint;
                this.savedAutomatically = savedAutomatically;
                this.plotterSetup = plotterSetup;
            }

            public State CurrentState
            {
                get { lock (stateLock) { return currentState; } }
            }

            /// <summary>
            /// The stored trace once save has finished successfully, otherwise null.
            /// </summary>
            public TraceInfo getTraceInfo()
            {
                lock (stateLock) { return traceInfo; }
            }

            /// <summary>
            /// Thread body: writes the trace file under a temporary name and renames it when
            /// complete, writes the CSV export, then trims the trace memory to Settings.MaxTraces.
            /// </summary>
            public void save()
            {
                // Every failure ends in the catch below, so save never throws to the thread that
                // runs it.
                try
                {
                    if (traceContainer == null)
                    {
                        throw new InvalidOperationException("No trace container to save");
                    }
                    Settings settings = SettingsSingleton.getInstance();
                    // The id is read once and used for both the trace file name and the CSV
                    // export, so the two files of one measurement share the same number.
                    int traceId = settings.NextTraceId;
                    string folder = settings.TracePath;

                    TraceInfo info = new TraceInfo();
                    info.TraceId = traceId;
                    info.DateTime = DateTime.Now;
                    info.GainIndex = gainIndex;
                    info.DelayTime = delayTime;
                    info.PulseWidthIndex = pulseWidthIndex;
                    info.ZeroPoint = zeroPoint;
                    info.SavedAutomatically = savedAutomatically;
                    info.TraceContainer = traceContainer;
                    info.TracePlotterSetup = plotterSetup;

                    // The final name comes from TraceInfo.fileNameForId, the same helper the
                    // readers use, so the two sides agree on the name.
                    string fileName = Path.Combine(folder, TraceInfo.fileNameForId(traceId));
                    // Writing goes to the .tmp name first, so the final name only appears once the
                    // header and data have been completely written and the streams closed.
                    string tempName = fileName + ".tmp";
                    using (FileStream fs = new FileStream(tempName, FileMode.Create, FileAccess.Write))
                    using (BinaryWriter w = new BinaryWriter(fs))
                    {
                        writeHeader(w, info);
                        writeData(w, traceContainer, plotterSetup);
                    }
                    // File.Move throws when the target already exists, so an older file with the
                    // same id is deleted first and then replaced.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    File.Move(tempName, fileName);
                    // The FileInfo is stored only after the rename, so it points at the final name
                    // rather than at the .tmp file.
                    info.File = new FileInfo(fileName);

                    // The factory is chosen by the capture board type; when it returns null, no
                    // CSV export is written and the save still counts as successful.
                    ITraceContainerSaver csvSaver = TraceContainerSaverFactory.createTraceContainerSaver(traceContainer.PulseBoardType);
                    if (csvSaver != null)
                    {
                        csvSaver.save(traceContainer, traceId, folder);
                    }

                    // The cleanup runs after the new file exists, so the trace just saved is
                    // already counted in the MaxTraces limit.
                    new TraceCleanupStrategy(folder, settings.MaxTraces).cleanup();

                    // traceInfo and the state change under one lock, so a poller that sees
                    // FINISH_SUCCESSFUL always gets a non-null getTraceInfo.
                    lock (stateLock)
                    {
                        traceInfo = info;
                        currentState = State.FINISH_SUCCESSFUL;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and then absorbed; the screen only learns of it
                    // through FINISH_WITH_ERROR.
                    TraceMonitor.WriteExeption(ex);
                    lock (stateLock)
                    {
                        currentState = State.FINISH_WITH_ERROR;
                    }
                }
            }

            #region file format

            /// <summary>
            /// By the widths readHeader reads, the header takes 32 bytes: 4 of magic, 4 of version,
            /// 4 of id, 8 of ticks, three single bytes, an 8-byte zero point and a 1-byte flag.
            /// </summary>
            private static void writeHeader(BinaryWriter w, TraceInfo info)
            {
                w.Write(MAGIC);
                w.Write(FORMAT_VERSION);
                w.Write(info.TraceId);
                // Only the ticks are stored, so the DateTime read back has Unspecified kind.
                w.Write(info.DateTime.Ticks);
                w.Write(info.GainIndex);
                w.Write(info.DelayTime);
                w.Write(info.PulseWidthIndex);
                w.Write(info.ZeroPoint);
                w.Write(info.SavedAutomatically);
            }

            /// <summary>
            /// Reads the header of a trace file into a new TraceInfo (traces not loaded).
            /// </summary>
            internal static TraceInfo readHeader(FileInfo file)
            {
                // Reads only the header, so a list of traces can be built without loading each
                // file's trace buffers.
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                using (BinaryReader r = new BinaryReader(fs))
                {
                    TraceInfo info = readHeader(r);
                    info.File = file;
                    return info;
                }
            }

            private static TraceInfo readHeader(BinaryReader r)
            {
                // ReadBytes returns fewer bytes at end of stream instead of throwing, hence the
                // length check before the byte-by-byte comparison.
                byte[] magic = r.ReadBytes(MAGIC.Length);
                if (magic.Length != MAGIC.Length)
                {
                    throw new InvalidDataException("Not a trace file");
                }
                for (int i = 0; i < MAGIC.Length; i++)
                {
                    if (magic[i] != MAGIC[i])
                    {
                        throw new InvalidDataException("Not a trace file");
                    }
                }
                int version = r.ReadInt32();
                if (version != FORMAT_VERSION)
                {
                    throw new InvalidDataException("Unknown trace file version " + version);
                }
                TraceInfo info = new TraceInfo();
                info.TraceId = r.ReadInt32();
                // Rebuilds the time from the stored ticks; the original DateTimeKind is lost.
                info.DateTime = new DateTime(r.ReadInt64());
                info.GainIndex = r.ReadByte();
                info.DelayTime = r.ReadByte();
                info.PulseWidthIndex = r.ReadByte();
                info.ZeroPoint = r.ReadDouble();
                info.SavedAutomatically = r.ReadBoolean();
                return info;
            }

            /// <summary>
            /// Loads traces and plotter setup of the file of traceInfo into it.
            /// </summary>
            internal static void readData(TraceInfo traceInfo)
            {
                using (FileStream fs = new FileStream(traceInfo.File.FullName, FileMode.Open, FileAccess.Read))
                using (BinaryReader r = new BinaryReader(fs))
                {
                    // The header is read again only to move past it, and this also checks the
                    // magic and version before any data is read; the returned info is discarded.
                    readHeader(r);
                    TraceContainer tc = new TraceContainer();
                    tc.SWVersion = r.ReadString();
                    tc.TDRMode = (Settings.TDRMode)r.ReadInt32();
                    tc.AutoIteratorMode = (FaultTraceIteratorStrategyFactory.AutoIteratorMode)r.ReadInt32();
                    tc.PulseBoardType = (Const.CaptureBoardType)r.ReadInt32();
                    GraphicalTracePlotter.Setup setup = readSetup(r);

                    // The setters of the container tag each trace with its type.
                    TraceData primaryWell = readTrace(r);
                    TraceData secondaryWell = readTrace(r);
                    TraceData fault = readTrace(r);
                    TraceData optimalFault = readTrace(r);
                    TraceData secondaryFault = readTrace(r);
                    if (primaryWell != null) tc.PrimaryWellTrace = primaryWell;
                    if (secondaryWell != null) tc.SecondaryWellTrace = secondaryWell;
                    if (fault != null) tc.FaultTrace = fault;
                    if (optimalFault != null) tc.OptimalFaultTrace = optimalFault;
                    if (secondaryFault != null) tc.SecondaryFaultTrace = secondaryFault;

                    // A count of -1 is how writeData marks a missing list; in that case
                    // RawFaultTraceList is left as the new container has it.
                    int rawCount = r.ReadInt32();
                    if (rawCount >= 0)
                    {
                        List<TraceData> raw = new List<TraceData>(rawCount);
                        for (int i = 0; i < rawCount; i++)
                        {
                            raw.Add(readTrace(r));
                        }
                        tc.RawFaultTraceList = raw;
                    }

                    // Each transformer is read as a double position followed by an int likelihood,
                    // in the order writeData writes them.
                    int transformerCount = r.ReadInt32();
                    for (int i = 0; i < transformerCount; i++)
                    {
                        double position = r.ReadDouble();
                        int likelyHood = r.ReadInt32();
                        tc.TransformerList.Add(new TransformerData(position, likelyHood));
                    }

                    traceInfo.TraceContainer = tc;
                    traceInfo.TracePlotterSetup = setup;
                }
            }

            /// <summary>
            /// The fixed order is: software version, three enums as ints, setup, five optional
            /// traces, raw list and transformer list; readData reads in exactly this order.
            /// </summary>
            private static void writeData(BinaryWriter w, TraceContainer tc, GraphicalTracePlotter.Setup setup)
            {
                // A null version is written as an empty string, so it reads back as "" rather than
                // null.
                w.Write(tc.SWVersion ?? string.Empty);
                w.Write((int)tc.TDRMode);
                w.Write((int)tc.AutoIteratorMode);
                w.Write((int)tc.PulseBoardType);
                writeSetup(w, setup);

                writeTrace(w, tc.PrimaryWellTrace);
                writeTrace(w, tc.SecondaryWellTrace);
                writeTrace(w, tc.FaultTrace);
                writeTrace(w, tc.OptimalFaultTrace);
                writeTrace(w, tc.SecondaryFaultTrace);

                // A null list and an empty list are kept apart: null is written as -1 and an empty
                // list as 0.
                List<TraceData> raw = tc.RawFaultTraceList;
                if (raw == null)
                {
                    w.Write(-1);
                }
                else
                {
                    w.Write(raw.Count);
                    foreach (TraceData td in raw)
                    {
                        writeTrace(w, td);
                    }
                }

                // A null transformer list is written as count 0 and reads back as an empty list.
                List<TransformerData> transformers = tc.TransformerList ?? new List<TransformerData>();
                w.Write(transformers.Count);
                foreach (TransformerData t in transformers)
                {
                    w.Write(t.Position);
                    w.Write(t.LikelyHood);
                }
            }

            private static void writeTrace(BinaryWriter w, TraceData td)
            {
                // Each trace starts with a presence flag; a missing trace takes one byte and
                // readTrace returns null for it.
                w.Write(td != null);
                if (td == null)
                {
                    return;
                }
                w.Write((int)td.Typ);
                w.Write(td.GainIndex);
                w.Write(td.PulseWidthIndex);
                w.Write(td.StepWidth);
                w.Write(td.StartFilled);
                w.Write(td.Count);
                w.Write(td.VerticalOffset);
                w.Write(td.Filled);
                // The buffer length goes before the bytes, so the reader knows how many to take.
                // By readTrace's widths a present trace uses 25 bytes plus its buffer, so a trace
                // with a 1000-byte buffer takes 1025 bytes.
                w.Write(td.TraceBuffer.Length);
                w.Write(td.TraceBuffer);
            }

            private static TraceData readTrace(BinaryReader r)
            {
                if (!r.ReadBoolean())
                {
                    return null;
                }
                TraceData.TraceTyp typ = (TraceData.TraceTyp)r.ReadInt32();
                byte gain = r.ReadByte();
                byte pulse = r.ReadByte();
                byte step = r.ReadByte();
                int start = r.ReadInt32();
                int count = r.ReadInt32();
                int offset = r.ReadInt32();
                bool filled = r.ReadBoolean();
                int length = r.ReadInt32();
                // The trace is created with size 0 and then given the buffer read from the file,
                // so its length comes from the file and not from the constructor.
                TraceData td = new TraceData(0);
                td.TraceBuffer = r.ReadBytes(length);
                td.Typ = typ;
                td.GainIndex = gain;
                td.PulseWidthIndex = pulse;
                td.StepWidth = step;
                td.StartFilled = start;
                td.Count = count;
                td.VerticalOffset = offset;
                td.Filled = filled;
                return td;
            }

            /// <summary>
            /// Like traces, a null setup is written as a single false byte and read back as null.
            /// </summary>
            private static void writeSetup(BinaryWriter w, GraphicalTracePlotter.Setup s)
            {
                w.Write(s != null);
                if (s == null)
                {
                    return;
                }
                w.Write(s.ZoomFactor);
                // ViewPos has its own presence flag inside the setup, so a setup without a view
                // position still reads back in full.
                w.Write(s.ViewPos != null);
                if (s.ViewPos != null)
                {
                    w.Write(s.ViewPos.Start);
                    w.Write(s.ViewPos.Width);
                }
                w.Write(s.FaultAtPos);
                w.Write(s.FaultEnabled);
                w.Write(s.CursorOnePos);
                w.Write(s.CursorTwoPos);
                w.Write(s.CursorOneEnabled);
                w.Write(s.CursorTwoEnabled);
                w.Write(s.CableEndPos);
                w.Write(s.CableEndEnabled);
                w.Write((int)s.CableEndTyp);
                w.Write(s.ICEMode);
                w.Write(s.ZeroPointPos);
                w.Write(s.ZeroPointEnabled);
                w.Write(s.RateFactor);
                w.Write((int)s.RateUnit);
                w.Write((int)s.MeasuringUnit);
            }

            private static GraphicalTracePlotter.Setup readSetup(BinaryReader r)
            {
                if (!r.ReadBoolean())
                {
                    return null;
                }
                GraphicalTracePlotter.Setup s = new GraphicalTracePlotter.Setup();
                s.ZoomFactor = r.ReadDouble();
                // When the view position flag is false, s.ViewPos keeps whatever value a new Setup
                // gives it.
                if (r.ReadBoolean())
                {
                    GraphicalTracePlotter.ViewPos vp = new GraphicalTracePlotter.ViewPos();
                    vp.Start = r.ReadDouble();
                    vp.Width = r.ReadDouble();
                    s.ViewPos = vp;
                }
                s.FaultAtPos = r.ReadDouble();
                s.FaultEnabled = r.ReadBoolean();
                s.CursorOnePos = r.ReadDouble();
                s.CursorTwoPos = r.ReadDouble();
                s.CursorOneEnabled = r.ReadBoolean();
                s.CursorTwoEnabled = r.ReadBoolean();
                s.CableEndPos = r.ReadDouble();
                s.CableEndEnabled = r.ReadBoolean();
                s.CableEndTyp = (etray_analyze.CableEnd)r.ReadInt32();
                s.ICEMode = r.ReadBoolean();
                s.ZeroPointPos = r.ReadDouble();
                s.ZeroPointEnabled = r.ReadBoolean();
                s.RateFactor = r.ReadDouble();
                s.RateUnit = (Settings.RateFactor)r.ReadInt32();
                s.MeasuringUnit = (Settings.MeasuringUnit)r.ReadInt32();
                return s;
            }

            #endregion
        }
    }
}
