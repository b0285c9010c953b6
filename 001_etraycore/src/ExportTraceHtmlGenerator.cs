/*
 * Exports a list of traces into a folder tree under the chosen root, then builds HTML pages over
 * that tree from resource templates. process first copies each trace into root/serial
 * number/year-month-day/trace id, together with an optional .csv.gz beside it and a BMP plot. It
 * then renders one index.html per date folder, a unit.dat in the serial-number folder and a root
 * index.html, and finally refills root/ext from resource files. Rendering goes through
 * EtrayTemplateParser, which calls processTag for each tag and skipToTag after a SKIPCONTENT
 * reply. The iterator tags keep enumerators in fields, so a start tag must come before its end tag
 * and the per-item tags in between. Progress and errors are shown on the message screen given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using etray_core.parser;
using System.Threading;
using etray_core.gui.screen;
using System.Drawing.Imaging;
using System.Drawing;

namespace etray_core
{
    public class ExportTraceHtmlGenerator : EtrayTemplateParserHandler
    {
        /// <summary>
        /// Holds the traces to export during the copy phase. createIndexHtmlForDateFolder then
        /// replaces it with the traces of the date folder being rendered, and the trace iterator
        /// tags walk that list.
        /// </summary>
        private List<Util.TraceInfo> tiList;
        /// <summary>
        /// Moved by EtrayItrTracesStart and EtrayItrTracesEnd; the per-trace tags read its Current,
        /// so they are only valid inside that loop.
        /// </summary>
        private List<Util.TraceInfo>.Enumerator tiListenum;

        /// <summary>
        /// Maps each date folder that has an index.html to the first trace read from it.
        /// readDateTraces creates it on first use, and the date tags of the root index read from
        /// it.
        /// </summary>
        private Dictionary<DirectoryInfo, Util.TraceInfo> daMap;
        /// <summary>
        /// Walks the date-folder keys of daMap; EtrayDate, EtrayDateLong and EtrayTraceCount use
        /// its Current.
        /// </summary>
        private Dictionary<DirectoryInfo, Util.TraceInfo>.KeyCollection.Enumerator daListenum;

        /// <summary>
        /// Export target; it receives the serial-number folder, the root index.html and the ext
        /// folder.
        /// </summary>
        private DirectoryInfo rootDirectory;

        private DirectoryInfo currentDateDirectory;

        /// <summary>
        /// Receives progress texts and the final processFinish or processError call.
        /// </summary>
        private IMessageScreen ms;

        /// <summary>
        /// Created on the first picture and reused for every later one, so the size is set only
        /// once.
        /// </summary>
        private GraphicalTracePlotter tracePlotter;

        /// <summary>
        /// Format and extension belong together: the extension names the file written in
        /// generateTracePicture and the link that EtrayTracePicture writes.
        /// </summary>
        private static readonly ImageFormat imageFormat = ImageFormat.Bmp;

        private static readonly String imageFileExtension = "bmp";

        /// <summary>
        /// Root subfolders containing a unit.dat, collected by readUnitFolder for the unit folder
        /// loop.
        /// </summary>
        private List<DirectoryInfo> unitFolderList;

        private List<DirectoryInfo>.Enumerator unitFolderListEnum;

        /// <summary>
        /// End tag that the parser skips to after processTag answers SKIPCONTENT; skipToTag returns
        /// it.
        /// </summary>
        private String skipTag;

        /// <summary>
        /// Only stores its arguments; all file work waits for process.
        /// </summary>
        public ExportTraceHtmlGenerator(IMessageScreen ms, List<Util.TraceInfo> tiList, DirectoryInfo directory)
        {
            this.ms = ms;
            this.tiList = tiList;
            rootDirectory = directory;
        }

        /// <summary>
        /// Runs the whole export on the calling thread in a fixed order. The copy phase comes
        /// first, then the date indexes, then unit.dat, then the root index. The root index needs
        /// both the date index.html files (found by readDateTraces) and unit.dat (found by
        /// readUnitFolder). IO and access errors end the run with the copy error texts; an aborted
        /// thread ends it without any message.
        /// </summary>
        public void process()
        {
            try
            {
                ms.setTlInformationSecond("");
                int i = 0;
                // Counter i gives the "n of total" progress text, e.g. 3 and 10 for the third of
                // ten traces.
                foreach (Util.TraceInfo ti in tiList)
                {
                    ms.setTlInformation(string.Format(SettingsSingleton.getInstance().Translator.getTranslation("TraceExport.ProcessTraces"),
                                                        ++i, tiList.Count));
                    processTraceInfo(ti, rootDirectory);
                    // Waits longer when the backend is simulated.
                    Thread.Sleep(SettingsSingleton.getInstance().SimulateBackend ? 2000 : 20);
                }
                
                ms.setTlInformation(SettingsSingleton.getInstance().Translator.getTranslation("TraceExport.CreateHtml"));
                ms.setTlInformationSecond(SettingsSingleton.getInstance().Translator.getTranslation("TraceExport.Step1of2"));
                // Expects the serial-number folder made by processTraceInfo; indexing [0] throws
                // if no such folder exists.
                DirectoryInfo  snDirectory = rootDirectory.GetDirectories(SettingsSingleton.getInstance().SerialNumber)[0];
                DirectoryInfo[] dateList = snDirectory.GetDirectories();
                // Each date folder gets its own index from the traces found on disk, not from the
                // traces passed in.
                foreach (DirectoryInfo dateFolder in dateList) {
                       createIndexHtmlForDateFolder(dateFolder);
                }

                createUnitIndex(snDirectory);
                Thread.Sleep(SettingsSingleton.getInstance().SimulateBackend ? 2000 : 20);

                createIndexHtml();
                ms.setTlInformation(SettingsSingleton.getInstance().Translator.getTranslation("TraceExport.CopyExtendedFiles"));
                ms.setTlInformationSecond(SettingsSingleton.getInstance().Translator.getTranslation("TraceExport.Step2of2"));
                Thread.Sleep(1000);

                // The ext folder is deleted with all its content and made again, so no stale files
                // remain and the CopyTo calls below don't hit existing names, which would throw.
                DirectoryInfo di = new DirectoryInfo(string.Format("{0}/ext", rootDirectory.FullName));
                if (di.Exists) {
                    di.Delete(true);
                }
                di.Create();
                Thread.Sleep(SettingsSingleton.getInstance().SimulateBackend ? 2000 : 20);

                DirectoryInfo extSource = new DirectoryInfo(string.Format("{0}/HtmlExportExt", SettingsSingleton.getInstance().ResourcePath));
                // Copies only the top-level files of HtmlExportExt; subfolders are not copied.
                foreach (FileInfo componentFile in extSource.GetFiles()) {
                    componentFile.CopyTo(string.Format("{0}/{1}", di.FullName, componentFile.Name));
                }

                ms.processFinish();
                GC.Collect();
            }
            catch (IOException ioE)
            {
                // IO failures and access failures are handled alike: the exception is logged, both
                // error lines are shown and the screen is told the process failed.
                TraceMonitor.LogException(ioE);
                ms.setTlInformation(Screen.getMessage("CopyToUsb.Error"));
                ms.setTlInformationSecond(Screen.getMessage("CopyToUsb.Error.Secound"));
                ms.processError();
            }
            catch (UnauthorizedAccessException uaE)
            {
                TraceMonitor.LogException(uaE);
                ms.setTlInformation(Screen.getMessage("CopyToUsb.Error"));
                ms.setTlInformationSecond(Screen.getMessage("CopyToUsb.Error.Secound"));
                ms.processError();
            }
            catch (ThreadAbortException)
            { }
        }

        /// <summary>
        /// FileMode.Create overwrites an index.html left from an earlier export.
        /// </summary>
        private void createIndexHtml()
        {
            StreamWriter sw = new StreamWriter(new FileStream(string.Format("{0}/index.html", rootDirectory.FullName), FileMode.Create));
            parseTemplate(ResourceManager.TMPL_INDEX_HTML_TRACE_EXPORT, sw);
        }

        /// <summary>
        /// Renders the trace list template, which reads tiList, so tiList must already hold this
        /// folder's traces.
        /// </summary>
        private void createDateIndexHtml(DirectoryInfo folder)
        {
            StreamWriter swDate = new StreamWriter(new FileStream(string.Format("{0}/index.html", folder.FullName), FileMode.Create));
            parseTemplate(ResourceManager.TMPL_HTML_TRACE_EXPORT, swDate);
        }

        /// <summary>
        /// Writes unit.dat; readUnitFolder later takes any root subfolder with this file to be a
        /// unit folder.
        /// </summary>
        private void createUnitIndex(DirectoryInfo snDirectory)
        {
            StreamWriter su = new StreamWriter(new FileStream(string.Format("{0}/unit.dat", snDirectory.FullName), FileMode.Create));
            parseTemplate(ResourceManager.TMPL_UNIT_DIV_CODE, su);
        }

        /// <summary>
        /// Checks that the template exists first, so a missing template raises an IOException that
        /// process reports. Passing this as the handler makes the parser call processTag and
        /// skipToTag on this object.
        /// </summary>
        private void parseTemplate(string template, StreamWriter outputStream)
        {
            EtrayTemplateParser p = new EtrayTemplateParser();
            string filePath = string.Format("{0}{1}", SettingsSingleton.getInstance().ResourcePath, template);
            FileInfo fileInfo = new FileInfo(filePath);
            if (!(fileInfo != null && fileInfo.Exists))
            {
                throw new IOException(string.Format("Can't find template {0}", filePath));
            }
            p.parse(this, SettingsSingleton.getInstance().ResourcePath + template, outputStream);
        }

        /// <summary>
        /// Rebuilds tiList from the trace subfolders of one date folder. A subfolder named N counts
        /// only if it holds ETRAY_N.trc and Util.readTraceInfo returns a value for it. If none
        /// qualify, tiList stays null and no index.html is written for that date, so readDateTraces
        /// later leaves the folder out.
        /// </summary>
        private void createIndexHtmlForDateFolder(DirectoryInfo dateFolder)
        {
            tiList = null;
            DirectoryInfo[] traceList = dateFolder.GetDirectories();
            foreach (DirectoryInfo trace in traceList)
            {
                string traceFileName = string.Format("ETRAY_{0}.trc", trace.Name);
                FileInfo tracefileInfo = new FileInfo(string.Format("{0}/{1}", trace.FullName, traceFileName));
                if (tracefileInfo.Exists)
                {
                    Util.TraceInfo ti = Util.readTraceInfo(tracefileInfo);
                    if (ti != null)
                    {
                        if (tiList == null)
                        {
                            tiList = new List<Util.TraceInfo>();
                        }
                        tiList.Add(ti);
                    }
                }
            }

            currentDateDirectory = dateFolder;
            if (tiList != null && tiList.Count > 0)
            {
                  createDateIndexHtml(dateFolder);
            }
        }

        /// <summary>
        /// Copies one trace into the export tree and draws its picture. It returns false when a
        /// folder can't be made or a copy doesn't show up afterwards. It returns true when the
        /// trace folder already exists or the export succeeded.
        /// </summary>
        private bool processTraceInfo(Util.TraceInfo ti, DirectoryInfo etrayTracesRoot)
        {
            // --- check if pc number folder exists ---
            string dpath  = SettingsSingleton.getInstance().SerialNumber;
            DirectoryInfo existTDRFolder = existFolder(dpath, etrayTracesRoot);
            if (existTDRFolder == null || !existTDRFolder.Exists)
            {
                TraceMonitor.Write("Cannot create folder below etrayTracesRoot");
                return false;
            }

            // --- check if date folder exists ---
            dpath = string.Format("{0:yyyy}{0:MM}{0:dd}", ti.DateTime);
            DirectoryInfo existDateFolder = existFolder(dpath, existTDRFolder);
            if (existDateFolder == null || !existDateFolder.Exists)
            {
                TraceMonitor.Write("Cannot create folder below etrayTracesRoot");
                return false;
            }

            // The search pattern can match more than the exact name, so Equals picks the exact
            // folder. A trace already exported is left as it is, and its files and picture are not
            // redone.
            foreach (DirectoryInfo di in existDateFolder.GetDirectories(ti.TraceIdAsFormatString))
            {
                if (di.Name.Equals(ti.TraceIdAsFormatString))
                {
                    return true;
                }
            }

            // The trace folder is new, so the CopyTo below can't meet an existing file.
            DirectoryInfo traceFolder = existDateFolder.CreateSubdirectory(ti.TraceIdAsFormatString);
            // copy binary trace file
            FileInfo fileInfo = ti.File.CopyTo(string.Format("{0}/{1}", traceFolder.FullName, ti.FileName));
            if (!(fileInfo.Exists))
            {
                return false;
            }
            //copy gz file if it exists
            string gzFiles = ti.FileName.Split('.')[0] + ".csv.gz";
            if (File.Exists(ti.File.DirectoryName + @"\" + gzFiles))
            {
                FileInfo gzFI = new FileInfo(ti.File.DirectoryName + @"\" + gzFiles);
                fileInfo = gzFI.CopyTo(string.Format("{0}/{1}", traceFolder.FullName, gzFiles));
                if (!(fileInfo.Exists))
                {
                    return false;
                }
            }
            // The picture is drawn only after the copies succeeded.
            generateTracePicture(ti, traceFolder);
            // free resources of tracePicture
            GC.Collect();
            return true;
        }

        /// <summary>
        /// Returns the subfolder with exactly this name, compared case-sensitively, or creates it
        /// when none matches.
        /// </summary>
        private DirectoryInfo existFolder(string folder, DirectoryInfo di)
        {

            foreach (DirectoryInfo ldi in di.GetDirectories())
            {
                if (ldi.Name.Equals(folder))
                {
                    return ldi;
                }
            }
            return di.CreateSubdirectory(folder);

        }

        /// <summary>
        /// Fills daMap for the root index. It keeps subfolders of the serial-number folder whose
        /// name has eight characters and which hold an index.html, pairing each with a trace read
        /// from it.
        /// </summary>
        private void readDateTraces()
        {
            DirectoryInfo tdrDirectory = rootDirectory.GetDirectories(SettingsSingleton.getInstance().SerialNumber)[0];
            foreach (DirectoryInfo lldi in tdrDirectory.GetDirectories())
            {
                const int DATE_STRING_LENGTH = 8;
                if (lldi.Name.Length == DATE_STRING_LENGTH)
                {
                    FileInfo[] file = lldi.GetFiles("index.html");
                    if (file != null && file.Length >= 1)
                    {
                        Util.TraceInfo ti = existOneTrace(lldi);
                        if (ti != null)
                        {
                            if (daMap == null)
                            {
                                daMap = new Dictionary<DirectoryInfo, Util.TraceInfo>();
                            }
                            daMap.Add(lldi, ti);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds each root subfolder holding a unit.dat to unitFolderList, creating the list on
        /// first use.
        /// </summary>
        private void readUnitFolder()
        {
            foreach (DirectoryInfo di in rootDirectory.GetDirectories())
            {
                FileInfo[] file = di.GetFiles("unit.dat");
                if (file != null && file.Length >= 1 && file[0].Exists)
                {
                    if (unitFolderList == null)
                    {
                        unitFolderList = new List<DirectoryInfo>();
                    }
                    unitFolderList.Add(di);
                }
            }
        }

        /// <summary>
        /// Returns what Util.readTraceInfo gives for the first trace subfolder that has its
        /// ETRAY_N.trc, even if that is null; later folders are not tried. Any exception yields
        /// null.
        /// </summary>
        private Util.TraceInfo existOneTrace(DirectoryInfo dateFolder)
        {
            try
            {
                DirectoryInfo[] traces = dateFolder.GetDirectories();
                foreach (DirectoryInfo trace in traces)
                {
                    string traceFileName = string.Format("ETRAY_{0}.trc", trace.Name);
                    FileInfo tracefileInfo = new FileInfo(string.Format("{0}/{1}", trace.FullName, traceFileName));
                    if (tracefileInfo.Exists)
                    {
                        return Util.readTraceInfo(tracefileInfo);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Callback for every template tag. Value tags write text and answer NOCONTENT. Loop start
        /// tags set the enumerator on the first item and answer SETMARKER, or set skipTag and
        /// answer SKIPCONTENT when there is nothing to loop over. Loop end tags step on and answer
        /// LASTMARKER to repeat the block, or REMOVEMARKER after the last item. Unknown tags get
        /// NOETRAYTAG.
        /// </summary>
        public EtrayTemplateParser.ParserCmd processTag(string tagname, Dictionary<string, string> args, StreamWriter os)
        {
            Settings.UnitConfig us = SettingsSingleton.getInstance().UnitSettings;
            switch (tagname)
            {
            case "EtrayPagetitle":
            {
                os.Write("Etray traces!!");
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayItrTracesStart":
            {
                // The first MoveNext is needed here so Current is valid for the tags inside the
                // first pass.
                if (tiList != null && tiList.Count > 0)
                {
                    tiListenum = tiList.GetEnumerator();
                    tiListenum.MoveNext();
                    return EtrayTemplateParser.ParserCmd.SETMARKER;
                }
                else
                {
                    skipTag = "EtrayItrTracesEnd";
                    return EtrayTemplateParser.ParserCmd.SKIPCONTENT;
                }
            }
            case "EtrayItrTracesEnd":
            {
                if (tiList == null || tiList.Count < 1)
                {
                    return EtrayTemplateParser.ParserCmd.NOCONTENT;
                }
                // With three traces the end tag answers LASTMARKER twice and then REMOVEMARKER, so
                // the block is rendered three times.
                if (tiListenum.MoveNext())
                {
                    return EtrayTemplateParser.ParserCmd.LASTMARKER;
                }
                else
                {
                    return EtrayTemplateParser.ParserCmd.REMOVEMARKER;
                }
            }
            case "EtrayTracePicture":
            {
                // The link is relative to the date folder: trace id folder, then the trace file
                // name with the image extension, as generateTracePicture names the file.
                os.Write(string.Format("{0}/{1}.{2}", tiListenum.Current.TraceIdAsFormatString,
                             tiListenum.Current.FileName, imageFileExtension));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceDate":
            {
                os.Write(string.Format(SettingsSingleton.getInstance().Translator.getTranslation("Format.Date"), tiListenum.Current.DateTime));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceTime":
            {
                os.Write(string.Format(SettingsSingleton.getInstance().Translator.getTranslation("Format.Time"), tiListenum.Current.DateTime));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceFilename":
            {
                os.Write(tiListenum.Current.FileName);
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceBinFilename":
            {
                os.Write(string.Format("{0}/{1}", tiListenum.Current.TraceIdAsFormatString, tiListenum.Current.FileName));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceXmlFilename":
            {
                os.Write(string.Format("{0}/{1}.xml", tiListenum.Current.TraceIdAsFormatString, tiListenum.Current.FileName));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceListDate":
            {
               // Uses the first trace's date as the date of the whole list; writes nothing when
               // the list is empty.
               if (tiList != null && tiList.Count > 0)
               {
                    os.Write(string.Format(SettingsSingleton.getInstance().Translator.getTranslation("Format.Date"), tiList[0].DateTime));
                }
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayItrDateStart":
            {
                // The date folders are read only when this tag is met, so the date indexes must
                // already be on disk.
                readDateTraces();
                if (daMap != null && daMap.Count > 0)
                {
                    daListenum = daMap.Keys.GetEnumerator();
                    daListenum.MoveNext();
                    return EtrayTemplateParser.ParserCmd.SETMARKER;
                }
                else
                {
                    skipTag = "EtrayItrDateEnd";
                    return EtrayTemplateParser.ParserCmd.SKIPCONTENT;
                }
            }
            case "EtrayItrDateEnd":
            {
                if (daMap == null || daMap.Count < 0)
                {
                    return EtrayTemplateParser.ParserCmd.NOCONTENT;
                }
                if (daListenum.MoveNext())
                {
                    return EtrayTemplateParser.ParserCmd.LASTMARKER;
                }
                else
                {
                    return EtrayTemplateParser.ParserCmd.REMOVEMARKER;
                }
            }
            case "EtrayDate":
            {
                // Written as year, month and day digits like the folder names, so it can be used
                // as a relative link to the date folder.
                os.Write(string.Format("{0:yyyy}{0:MM}{0:dd}", daMap[daListenum.Current].DateTime));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayDateLong":
            {
                 os.Write(string.Format(SettingsSingleton.getInstance().Translator.getTranslation("Format.Date"), daMap[daListenum.Current].DateTime));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTraceCount":
            {
                // Counts trace subfolders of the current date whose trace file gives a TraceInfo.
                // An exception stops the count and the number reached so far is written.
                int traceCounter = 0;
                try
                {
                    DirectoryInfo[] traces = daListenum.Current.GetDirectories();
                    foreach (DirectoryInfo trace in traces)
                    {
                        string traceFileName = string.Format("ETRAY_{0}.trc", trace.Name);
                        FileInfo tracefileInfo = new FileInfo(string.Format("{0}/{1}", trace.FullName, traceFileName));
                        Util.TraceInfo ti = Util.readTraceInfo(tracefileInfo);
                        if (ti != null)
                        {
                            traceCounter++;
                        }
                    }
                }
                catch (Exception)
                {
                }
                os.Write(string.Format("{0}", traceCounter));
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayResourceMessage":
            {
                // Writes the translation of the "key" argument, or a fixed notice when the tag has
                // no key.
                string message = args.ContainsKey("key") ? 
                                string.Format("{0}", SettingsSingleton.getInstance().Translator.getTranslation(args["key"])) :
                                "No messagekey given!";
                os.Write(message);
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayTORTEDORLogoStart":
            {
                // The two logo blocks exclude each other: with LogoEnabled the TORTEDOR block is
                // skipped, otherwise the customer block is.
                if (SettingsSingleton.getInstance().LogoEnabled)
                {
                    skipTag = "EtrayTORTEDORLogoEnd";
                    return EtrayTemplateParser.ParserCmd.SKIPCONTENT;
                }
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            case "EtrayCustomerLogoStart":
            {
                if (!SettingsSingleton.getInstance().LogoEnabled)
                {
                    skipTag = "EtrayCustomerLogoEnd";
                    return EtrayTemplateParser.ParserCmd.SKIPCONTENT;
                }
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            // Closing logo tags only mark where skipping stops and write nothing.
            case "EtrayTORTEDORLogoEnd":
            case "EtrayCustomerLogoEnd":
            {
                return EtrayTemplateParser.ParserCmd.NOCONTENT;
            }
            //------------------------ begin statistics tags -------------------
            case "EtrayUnitSN":
                {
                    os.Write(SettingsSingleton.getInstance().SerialNumber);
                    return EtrayTemplateParser.ParserCmd.NOCONTENT;
                }
            case "EtrayUnitTyp":
                {
                    os.Write(etray_core.Util.Format.formatUnitTypeName(us.UnitType));
                    return EtrayTemplateParser.ParserCmd.NOCONTENT;
                }
            case "EtrayUnitIdentifier":
                {
                    // The larger of Voltage and HiVoltage is passed as the voltage.
                    os.Write(etray_core.Util.Format.formatUnitSubTypeName(us.UnitType, Math.Max(us.Voltage, us.HiVoltage), us.ThVoltage, us.Capacitor));
                    return EtrayTemplateParser.ParserCmd.NOCONTENT;
                }
            case "EtrayItrUnitFolderStart":
                {
                    // Collects the unit folders when the tag is met, so unit.dat must already
                    // exist.
                    readUnitFolder();
                    if (unitFolderList != null && unitFolderList.Count > 0)
                    {
                        unitFolderListEnum = unitFolderList.GetEnumerator();
                        unitFolderListEnum.MoveNext();
                        return EtrayTemplateParser.ParserCmd.SETMARKER;
                    }
                    else
                    {
                        skipTag = "EtrayItrUnitFolderEnd";
                        return EtrayTemplateParser.ParserCmd.SKIPCONTENT;
                    }
                }
            case "EtrayWriteFileContent":
                {
                    // Copies the named file from the current unit folder as raw bytes into the
                    // output. The writer is flushed before and after, so the bytes land between
                    // the text written around them.
                    if (args.ContainsKey("file"))
                    {
                        if (unitFolderListEnum.Current.GetFiles(args["file"]) != null)
                        {
                            os.Flush();
                            FileStream currentVariant = unitFolderListEnum.Current.GetFiles(args["file"])[0].OpenRead();
                            byte[] buffer = new byte[1024];
                            int read;
                            // Reads in 1024-byte chunks and stops after a read that returns fewer
                            // than 1024 bytes.
                            do
                            {
                                read = currentVariant.Read(buffer, 0, buffer.Length);
                                if (read == -1)
                                {
                                    break;
                                }
                                os.BaseStream.Write(buffer, 0, read);
                            } while (read >= buffer.Length);
                            currentVariant.Close();
                            os.Flush();
                        }
                    }
                    return EtrayTemplateParser.ParserCmd.NOCONTENT;
                }
            case "EtrayItrUnitFolderEnd":
                {
                    if (unitFolderList == null || unitFolderList.Count < 1)
                    {
                        return EtrayTemplateParser.ParserCmd.NOCONTENT;
                    }
                    if (unitFolderListEnum.MoveNext())
                    {
                        return EtrayTemplateParser.ParserCmd.LASTMARKER;
                    }
                    else
                    {
                        return EtrayTemplateParser.ParserCmd.REMOVEMARKER;
                    }
                }
            //------------------------ end statistics tags -------------------
            default:
                {
                    return EtrayTemplateParser.ParserCmd.NOETRAYTAG;
                }
            }
        }

        /// <summary>
        /// Read by the parser after a SKIPCONTENT answer, so it must be set before that answer is
        /// returned.
        /// </summary>
        public String skipToTag()
        {
            return skipTag;
        }

        /// <summary>
        /// Loads the sample data into ti, then writes its plot as FileName.bmp into the trace
        /// folder.
        /// </summary>
        private void generateTracePicture(Util.TraceInfo ti, DirectoryInfo directory)
        {
            Util.readTraceData(ti);
            Stream stream = new FileStream(string.Format("{0}/{1}.{2}",
                                                        directory.FullName,
                                                        ti.FileName,
                                                        imageFileExtension),
                                          FileMode.Create);
            if (tracePlotter == null)
            {
                tracePlotter = new GraphicalTracePlotter();
                // All pictures are drawn at 600 by 225 pixels.
                tracePlotter.Size = new Size(600, 225);
            }
            // Container and plot settings are replaced for each trace, because the plotter is
            // shared.
            tracePlotter.TraceContainer = ti.TraceContainer;            
            tracePlotter.PlotterSettings = ti.TracePlotterSetup;
            tracePlotter.generateTraceAsPicture(stream, imageFormat);
            stream.Close();            
            GC.Collect();
            
        }
    }
}
