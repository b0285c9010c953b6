/*
 * Exercises the USB stick jobs against a folder named USB beside the test program, which stands in
 * as the stick. The constructor builds fresh settings, a hardware controller and a shown main
 * window. Each test then creates one screen through ScreenFactory, hands it a ScreenKeyValueMap,
 * focuses it and presses OK, and reads the outcome from the screen's information label or from the
 * files it writes. Dispose deletes the stick folder and nulls both singletons, so every test
 * starts without files or settings left by an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using etray_core;
using etray_core.gui.screen;
using Xunit;
using Screen = etray_core.Screen;

namespace etray.tests.Core
{
    /// <summary>
    /// The USB stick jobs on the PC, where the folder USB beside the program is the stick.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class UsbStickTests : IDisposable
    {
        /// <summary>
        /// Same path the program resolves for the stick on the PC, so files written here are what
        /// the export and import screens see.
        /// </summary>
        private readonly string stick = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USB");
        private readonly EtrayScreen etrayScreen;

        public UsbStickTests()
        {
            // The settings and the hardware controller are set up before the EtrayScreen is
            // constructed.
            CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16).DisplaySize = new System.Drawing.Size(640, 480);
            HardwareControllerSingleton.setInstance(new HardwareController());
            Directory.CreateDirectory(stick);
            etrayScreen = new EtrayScreen();
            etrayScreen.Show();
        }

        /// <summary>
        /// Recursive delete removes everything the exports wrote under the stick; the singletons
        /// are nulled for the next test in the collection.
        /// </summary>
        public void Dispose()
        {
            etrayScreen.Close();
            Directory.Delete(stick, true);
            HardwareControllerSingleton.makeNull();
            SettingsSingleton.makeNull();
        }

        [Fact]
        public void TraceExportWritesThePagesAndTheTraceFileOnTheStick()
        {
            // 2000 samples: indices 0 to 1499 hold 128 and 1500 to 1999 hold 200, so the CSV's
            // first data row is 128.
            Util.TraceData fault = new Util.TraceData(2000);
            for (int i = 0; i < 2000; i++)
            {
                fault.TraceBuffer[i] = (byte)(i < 1500 ? 128 : 200);
            }
            // Count and Filled mark the whole buffer as captured data.
            fault.Count = 2000;
            fault.Filled = true;
            // a multishot capture (CSV beside the trace) with a found transformer and no TDR samples
            TraceContainer container = new TraceContainer();
            container.FaultTrace = fault;
            container.PrimaryWellTrace = new Util.TraceData(2000);
            container.PulseBoardType = Const.CaptureBoardType.MULTISHOT;
            // The first argument comes back as Position 5 at the check after reloading.
            container.TransformerList.Add(new Util.TransformerData(5, 80));
            GraphicalTracePlotter.Setup setup = new GraphicalTracePlotter.Setup();
            setup.ZoomFactor = 1;
            // The view spans all 2000 samples at zoom 1.
            setup.ViewPos = new GraphicalTracePlotter.ViewPos { Start = 0, Width = 2000 };
            setup.RateFactor = 80;
            // the measuring screen saves a clone of its container
            Util.TraceContainerWriter writer = new Util.TraceContainerWriter(container.clone(), 0, 0, 0, 0, false, setup);
            // save stores the trace in the settings' TracePath; getTraceInfo describes that stored
            // file.
            writer.save();
            Util.TraceInfo stored = writer.getTraceInfo();
            Assert.NotNull(stored);
            // The finally removes the saved trace, so it does not stay in the trace path for later
            // tests.
            try
            {
                Screen screen = ScreenFactory.create(ScreenKey.ExportTraceToUSBScreen, etrayScreen.ClientRectangle.Size, etrayScreen);
                ScreenKeyValueMap traces = new ScreenKeyValueMap();
                // One trace to export; KEY_CALLED_FROM names the screen the export was opened
                // from.
                traces.Add(Const.KEY_TRACES_FOR_PROCESSING, new List<Util.TraceInfo> { stored });
                traces.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.TraceListFunctionScreen);
                screen.initializeScreen(traces);
                screen.focus();
                screen.okReleaseEvent(null, EventArgs.Empty);
                // The export finishes asynchronously, so the label is polled with screen.update
                // each round; on timeout the assert message is the label's current text.
                Assert.True(Poll.Until(() => screen.InformationLabel.Text == Screen.getMessage("CopyToUsb.ExportFinish"), screen.update), screen.InformationLabel.Text);

                // Stick layout: EtrayTraces, then the unit's serial number, then the trace's day
                // as yyyyMMdd.
                string day = Path.Combine(stick, "EtrayTraces", SettingsSingleton.getInstance().SerialNumber, stored.DateTime.ToString("yyyyMMdd"));
                string traceFolder = Path.Combine(day, stored.TraceIdAsFormatString);
                // The trace file is copied byte for byte into a folder named by the formatted
                // trace id.
                Assert.Equal(File.ReadAllBytes(stored.File.FullName), File.ReadAllBytes(Path.Combine(traceFolder, stored.FileName)));
                Assert.True(File.Exists(Path.Combine(traceFolder, stored.FileName + ".bmp")));
                // The day page links each trace as id/file name with a forward slash, whatever the
                // platform's separator.
                Assert.Contains(stored.TraceIdAsFormatString + "/" + stored.FileName, File.ReadAllText(Path.Combine(day, "index.html")));
                Assert.True(File.Exists(Path.Combine(stick, "EtrayTraces", "index.html")));

                // Reloading fills stored.TraceContainer from the file, showing the transformer
                // list survives the save.
                Util.readTraceData(stored);
                Assert.Equal(5, Assert.Single(stored.TraceContainer.TransformerList).Position);
                // The id is zero-padded to six digits, e.g. id 42 gives ETRAY_000042.csv.gz.
                string csv = Path.Combine(SettingsSingleton.getInstance().TracePath, string.Format("ETRAY_{0:000000}.csv.gz", stored.TraceId));
                using (StreamReader r = new StreamReader(new System.IO.Compression.GZipStream(File.OpenRead(csv), System.IO.Compression.CompressionMode.Decompress)))
                {
                    // A header row for the fault trace, then its first sample, which is 128.
                    Assert.Equal("FaultTrace,", r.ReadLine());
                    Assert.Equal("128,", r.ReadLine());
                }
            }
            finally
            {
                Util.removeTrace(stored);
            }
        }

        /// <summary>
        /// With no traces handed on, export and delete keep saying there is nothing to do.
        /// </summary>
        [Fact]
        public void TraceExportAndDeleteWithoutTracesShowTheNoTraceText()
        {
            // Each pair is a screen and the message key it must show.
            foreach (var (key, text) in new[] { (ScreenKey.ExportTraceToUSBScreen, "CopyToUsb.NoTracesToCopy"), (ScreenKey.DeleteTraceScreen, "RemoveTrace.Remove.NoTraceForDelete") })
            {
                Screen screen = ScreenFactory.create(key, etrayScreen.ClientRectangle.Size, etrayScreen);
                ScreenKeyValueMap none = new ScreenKeyValueMap();
                // A null list, not an empty one, is what these screens get here.
                none.Add(Const.KEY_TRACES_FOR_PROCESSING, null);
                none.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.TraceListFunctionScreen);
                screen.initializeScreen(none);
                screen.focus();
                // Checked without polling: the text is already set once initializeScreen and focus
                // return.
                Assert.Equal(Screen.getMessage(text), screen.InformationLabel.Text);
                // Disposed inside the loop so the first screen is gone before the second is
                // created.
                screen.Dispose();
            }
        }

        [Fact]
        public void CableListImportCopiesTheListFromTheStickIntoTheCableLists()
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CableLists", "DefaultCableList.xml");
            string onStick = Path.Combine(stick, "CableLists", "StickCables.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(onStick));
            // The shipped list is copied with its name attribute changed, so the list entry and
            // the imported file can be told apart from the default.
            File.WriteAllText(onStick, File.ReadAllText(shipped).Replace("name=\"Default\"", "name=\"Stick cables\""));
            // Import target: the program's CableLists folder under the stick file's own name.
            string imported = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CableLists", "StickCables.xml");
            try
            {
                Screen screen = ScreenFactory.create(ScreenKey.CableListImportScreen, etrayScreen.ClientRectangle.Size, etrayScreen);
                screen.initializeScreen();
                screen.focus();
                // the list shows the stick's cable lists; OK on the first one copies it
                Assert.True(Poll.Until(() => FindList() != null, screen.update));
                // The list item value is semicolon-separated and starts with the list's name and
                // file name.
                Assert.StartsWith("Y;Stick cables;StickCables.xml", FindList().Current.Value);
                screen.okPressEvent(null, EventArgs.Empty);
                Assert.True(Poll.Until(() => File.Exists(imported), screen.update));
                // The imported file must match the stick file exactly.
                Assert.Equal(File.ReadAllText(onStick), File.ReadAllText(imported));
            }
            finally
            {
                // Removing the import leaves the program's CableLists folder as shipped.
                File.Delete(imported);
            }
        }

        /// <summary>
        /// The measurements go to a CSV file named after the unit and the date; when that file
        /// cannot be written, the screen says that the export failed.
        /// </summary>
        [Fact]
        public void MeasurementExportWritesTheCsvFileOrTellsTheFailure()
        {
            // the hipot screen's container of measurements, which is internal to the program
            Type type = typeof(Settings).Assembly.GetType("etray_core.DataContainer");
            // Created by reflection because the type is not public.
            object measurements = Activator.CreateInstance(type);
            // The device name appears quoted in the written CSV.
            type.GetMethod("setDevice").Invoke(measurements, new object[] { "Hipot" });
            type.GetMethod("addMeasurement").Invoke(measurements, new object[] { "00:01", 20.0, 0.5, "00:01", "00:59" });
            string folder = Path.Combine(stick, "csv_export");
            // The first round writes the file; the second reuses its name to force a failure.
            foreach (bool blocked in new[] { false, true })
            {
                if (blocked)
                {
                    // a folder where the file has to go
                    string csv = Directory.GetFiles(folder).Single();
                    // Single asserts the first round wrote exactly one file.
                    Assert.Contains("\"Hipot\"", File.ReadAllText(csv));
                    File.Delete(csv);
                    // A directory at the file's path makes the second write fail, as long as the
                    // screen picks the same file name again.
                    Directory.CreateDirectory(csv);
                }
                Screen screen = ScreenFactory.create(ScreenKey.ExportMeasurementsToCSVScreen, etrayScreen.ClientRectangle.Size, etrayScreen);
                ScreenKeyValueMap map = new ScreenKeyValueMap();
                map.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, measurements);
                screen.initializeScreen(map);
                screen.focus();
                screen.okReleaseEvent(null, EventArgs.Empty);
                // One update is enough for the label to show the result.
                screen.update();
                Assert.Equal(Screen.getMessage(blocked ? "CopyToUsb.Error" : "CopyToUsb.ExportFinish"), screen.InformationLabel.Text);
                screen.Dispose();
            }
        }

        /// <summary>
        /// Template text outside the tags reaches the exported page as written, whatever its
        /// characters.
        /// </summary>
        [Fact]
        public void ExportTemplateTextIsCopiedAsWritten()
        {
            string template = Path.Combine(stick, "page.tmpl");
            string page = Path.Combine(stick, "page.html");
            // The tag is replaced while the surrounding text, including the non-ASCII characters,
            // must pass through unchanged.
            File.WriteAllText(template, "<h1><EtrayPagetitle></h1> Kabelmantel ≥ 5 MΩ");
            new etray_core.parser.EtrayTemplateParser().parse(new ExportTraceHtmlGenerator(null, null, null), template, new StreamWriter(page));
            Assert.Equal("<h1>Etray traces!!</h1> Kabelmantel ≥ 5 MΩ", File.ReadAllText(page));
        }

        /// <summary>
        /// The first visible list on the window, or null until a screen shows one.
        /// </summary>
        private ScrollingItemList FindList()
        {
            return etrayScreen.Controls.OfType<ScrollingItemList>().FirstOrDefault(c => c.Visible);
        }
    }
}
