/*
 * Collects the details and samples of one test run and writes them as a CSV file to the USB drive.
 * Setters store the text fields and ignore null or empty input. addMeasurement keeps one rounded
 * voltage and current pair per time string. exportDataToCSV checks the USB drive and the target
 * directory, then derives the file name from the device and date. It writes the samples beside a
 * block of labels and values in one file. An export reflects the fields and samples as they are at
 * the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace etray_core
{
    class DataContainer
    {

        /// <summary>
        /// Environment.TickCount taken at construction, in milliseconds since system start.
        /// </summary>
        long ticks;
        DirectoryInfo targetDirectory;
        private string device = "";
        private string serialnumber = "";
        private string hardwareid =" ";
        private string softwareVersion = "";
        private string mode = "";
        private string phase = "";
        private string voltage = "";
        private string frequency = "";
        private string capacity = "";
        private string resistance = "";
        private string result = "";

        /// <summary>
        /// Construction time by default. setDate replaces it, which changes both the file name and
        /// the date rows of the export.
        /// </summary>
        private DateTime date = DateTime.Now;
        private string testduration = "" ;
        private string remainingTime = "" ;

        /// <summary>
        /// Keyed by the time text and sorted by string comparison rather than by time value, so
        /// "10" sorts before "9". The pair holds whole volts and the current multiplied by 1000.
        /// </summary>
        private SortedList<string, KeyValuePair<int, int> > measurements;

        public DataContainer()
        {
            measurements = new SortedList<string, KeyValuePair<int, int> >();
            // The default target is csv_export under the USB root, resolved at construction.
            // setOutputDirectory replaces it.
            targetDirectory =  new DirectoryInfo( string.Format("{0}/csv_export", Util.getUsbRoot().FullName) );
            date = DateTime.Now;
            ticks = Environment.TickCount;

        }

        public DateTime getDate()
        {
            return date;
        }

        public long getTicksSinceStart()
        {
            return ticks;

        }

        /// <summary>
        /// Like the setters below, null or empty input keeps the previous value.
        /// </summary>
        public void setDevice(string dev)
        {
            if (dev != null && dev.Length > 0)
                device = dev;

        }
        public void setSerial(string serial)
        {
            if (serial != null && serial.Length > 0)
                serialnumber = serial;
        }
        public void setHardwareId(string hardwareid)
        {
            if (hardwareid != null && hardwareid.Length > 0)
                this.hardwareid = hardwareid;
        }
        public void setSoftwareVersion(string softwareVersion)
        {
            if (softwareVersion != null && softwareVersion.Length > 0)
                this.softwareVersion = softwareVersion;
        }
        public void setMode(string mode)
        {
            if (mode != null && mode.Length > 0)
                this.mode = mode;
        }
        public void setPhase(string phase)
        {
            if (phase != null && phase.Length > 0)
                this.phase = phase;
        }
        public void setVoltage(string voltage)
        {
            if (voltage != null && voltage.Length > 0)
                this.voltage = voltage;
        }

        public void setFrequency(string frequency)
        {
            if (frequency != null && frequency.Length > 0)
                this.frequency = frequency;
        }

        public void setCapacitance(string capacitance)
        {
            if (capacitance != null && capacitance.Length > 0)
                this.capacity = capacitance;
        }


        public void setResistance(string resistance)
        {
            if (resistance != null && resistance.Length > 0)
                this.resistance = resistance;
        }


        public void setDate(DateTime date)
        {
            this.date = date;
        }

        /// <summary>
        /// Counts distinct time keys, because a repeated time replaces its earlier sample.
        /// </summary>
        public int getSize()
        {
            if (measurements == null)
                return 0;
            return measurements.Count;
        }

        /// <summary>
        /// The test duration and remaining time are overwritten on every call, so the export shows
        /// the values from the last sample.
        /// </summary>
        public void addMeasurement(string time, double voltage, double current, string testDuration, string remainingTime)
        {
            this.remainingTime = remainingTime;
            this.testduration = testDuration; 

            try
            {
                // if the key exists, remove it first
                if (measurements.ContainsKey(time))
                    measurements.Remove(time);

                // Example: voltage 1234.6 and current 0.0427 are stored as 1235 and 43. The
                // current is multiplied by 1000, and its CSV column is headed µA.
                measurements.Add(time, new KeyValuePair<int,int>((int)Math.Round(voltage,0), (int)Math.Round(current*1000.0,0)));
            }
            catch(Exception e)
            {
                // On any failure the sample is dropped and its inputs are logged.
                TraceMonitor.Write("Time = " + time);
                TraceMonitor.Write("Voltage = " + voltage);
                TraceMonitor.Write("Current = " + current);
                TraceMonitor.LogException(e);
            }
        }

        /// <summary>
        /// Unlike the other setters, this stores null or empty input as given. The value is later
        /// written without added quotes.
        /// </summary>
        public void setResult(string res)
        {
            this.result = res;
        }

        public void setOutputDirectory(DirectoryInfo dir)
        {
            targetDirectory = dir;
        }
        
        /// <summary>
        /// Returns true at once when the directory exists and otherwise tries to create it. A null
        /// directory makes Create throw; that is logged and gives false.
        /// </summary>
        private bool checkDirectory()
        {

            if( targetDirectory != null && targetDirectory.Exists )
                return true;
            
            try
            {
                //Let's try to create the directory
                targetDirectory.Create();
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                return false;
            }
            
            if (targetDirectory != null)
                return targetDirectory.Exists;
            else
                return false;

        }

        private void addStringToCont(List<string> list, string entry)
        {
            list.Add(entry);
        }

        /// <summary>
        /// Returns the bare file name, without directory or .csv, on success and "error" otherwise.
        /// An existing file with the same name is overwritten.
        /// </summary>
        public string exportDataToCSV()
        {
            if (!Util.isUsbAvailable())
            {
                return "error";

            }

            if (!checkDirectory())
            {
                /*Too late*/
                TraceMonitor.Write("Target directory for csv-export not available after create!");
                return "error";
            }

            // build the filename
            string infoexport = device + "_" + date;
            // The date text depends on the current culture. The separators it may contain are
            // removed or turned into underscores to give a usable file name; for example, device
            // "A B.1" becomes "A_B1".
            infoexport = infoexport.Replace(".", "");
            infoexport = infoexport.Replace(":", "");
            infoexport = infoexport.Replace(",", "");
            infoexport = infoexport.Replace(";", "");
            infoexport = infoexport.Replace(" ", "_");
            infoexport = infoexport.Replace("/", "_");
            infoexport = infoexport.Replace("\\", "_");
            infoexport = infoexport.Replace("*", "_");
            infoexport = infoexport.Replace("?", "_");
            string filename = string.Format("{0}/" + infoexport + ".csv", targetDirectory.FullName);
            TraceMonitor.Debug("Csv-export filename= " + filename);

            StreamWriter csvwrite = null;
            FileStream fs = null;
            
            try
            {
                fs = new FileStream (filename, FileMode.Create, FileAccess.ReadWrite);
                if(!fs.CanWrite) 
                {
                    TraceMonitor.Write("Cannot write to file " + filename);
                    return "error";
                }    
                csvwrite = new StreamWriter(fs);

            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                return "error";
            }


            try
            {
                // Nine columns are written side by side. Columns 0 to 2 hold the samples under
                // their headers, 3 the labels and 4 the values. Columns 5 to 8 stay empty and only
                // add trailing commas to each line.
                List<List<string>> columns = new List<List<string>>();
                columns.Add(new List<string>());   //X-values
                columns.Add(new List<string>());    //Y-Values
                columns.Add(new List<string>());
                columns.Add(new List<string>());
                columns.Add(new List<string>());
                columns.Add(new List<string>());
                columns.Add(new List<string>());
                columns.Add(new List<string>());
                columns.Add(new List<string>());

                columns[0].Add("\"Test time\"");
                columns[1].Add("\"Voltage (V)\"");
                columns[2].Add("\"Current (µA)\"");

                // Labels in column 3 and values in column 4 pair up by row, so both lists must
                // keep the same order. The device name sits beside the serial number, Voltage
                // Range beside voltage and Duty Cycle beside frequency. The TanDelta rows and
                // those below them have no value in column 4.
                addStringToCont(columns[3], "\"" + device + "\"");
                columns[3].Add("\"Hardware ID:\"");
                columns[3].Add("\"Software Version:\"");
                columns[3].Add("\"Mode:\"");
                columns[3].Add("\"Phase:\"");
                columns[3].Add("\"Voltage Range:\"");
                columns[3].Add("\"Duty Cycle:\"");
                columns[3].Add("\"Capacity:\"");
                columns[3].Add("\"Resistance:\"");
                columns[3].Add("\"Date of test:\"");
                columns[3].Add("\"Start of test:\"");
                columns[3].Add("\"Test time:\"");
                columns[3].Add("\"Remaining time:\"");
                columns[3].Add("\"TanDelta Average:\"");
                columns[3].Add("\"TanDelta Diviance:\"");
                columns[3].Add("\"==============================\"");
                columns[3].Add("\"Result:\"");
                addStringToCont(columns[3], result);
                columns[3].Add("\"==============================\"");
                addStringToCont(columns[4], "\"" + serialnumber + "\"");
                addStringToCont(columns[4], "\"" + hardwareid + "\"");
                addStringToCont(columns[4], "\"" + softwareVersion + "\"");
                addStringToCont(columns[4], "\"" + mode + "\"");
                addStringToCont(columns[4], "\"" + phase + "\"");
                addStringToCont(columns[4], "\"" + voltage + "\"");
                addStringToCont(columns[4], "\"" + frequency + "\"");
                addStringToCont(columns[4], "\"" + capacity + "\"");
                addStringToCont(columns[4], "\"" + resistance + "\"");
                addStringToCont(columns[4], "\"" + date.Date.ToShortDateString() + "\"");
                // Keeps hh:mm:ss from the time of day, so 09:30:00.5 becomes 09:30:00.
                addStringToCont(columns[4], "\"" + date.TimeOfDay.ToString().Substring(0, 8) + "\"");
                addStringToCont(columns[4], "\"" + testduration + "\"");
                addStringToCont(columns[4], "\"" + remainingTime + "\"");

                foreach (KeyValuePair<string, KeyValuePair<int, int>> item in measurements)
				{

                        columns[0].Add(item.Key);
                        columns[1].Add(item.Value.Key.ToString());
                        columns[2].Add(item.Value.Value.ToString());
                }


                // Column 3 has 19 entries and column 4 has 13. With 5 samples the file has 19
                // lines; with 30 samples it has 31.
                int rowCount = Math.Max(columns[0].Count, Math.Max(columns[4].Count, columns[3].Count));

                for (int row = 0; row < rowCount; ++row)
                {
                    for (int col = 0; col < columns.Count; ++col)
                    {
                        // A shorter column leaves an empty cell, but the comma is still written,
                        // so every line has nine fields.
                        if (row < columns[col].Count)
                            csvwrite.Write(columns[col][row]);

                        if (col < columns.Count - 1)
                            csvwrite.Write(",");
                    }
                    csvwrite.Write(csvwrite.NewLine);
                }

                // Closing the writer flushes the buffered text to the file.
                csvwrite.Close();
                fs.Close();
                return infoexport;
            }
            catch (Exception e)
            {
                // Any write error is logged and reported as "error", and the partly written file
                // stays in place.
                TraceMonitor.LogException(e);
                csvwrite.Close();
                return "error";
            }
        }

    }

}
