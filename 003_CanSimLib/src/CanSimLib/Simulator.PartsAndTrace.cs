using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace CanSimLib
{
	/// <summary>
	/// The simulated parts at power-up, and the trace the tray's TDR capture reads.
	/// </summary>
	public partial class Simulator
	{
		/// <summary>
		/// The I²C parts as a powered tray has them: the DS3501 (wiper 9 at 0, temperature 12 at
		/// 25 °C, supply 14 at 195 = 4.99 V), the power converter (channel 0 battery 12.5 V, 1 no
		/// external supply, 2 the 12 V rail, 3 the 24 V rail, in 1.44375 mV counts) and the HV
		/// converter (all channels 0 until HV is switched on). The trace lists start empty.
		/// </summary>
		private static void initParts() {
			i2cDS3501 = new Dictionary<byte,byte>();
			i2cDS3501[9] = 0;
			i2cDS3501[12] = 25;
			i2cDS3501[14] = 195;

			ADvaluesMCP3424_PWR = new Dictionary<byte,ushort>();
			ADvaluesMCP3424_PWR[0] = 8658;
			ADvaluesMCP3424_PWR[1] = 0;
			ADvaluesMCP3424_PWR[2] = 8312;
			ADvaluesMCP3424_PWR[3] = 16623;

			ADvaluesMCP3424_HVS = new Dictionary<byte,ushort>();
			for(byte ch = 0; ch < 4; ch++) {
				ADvaluesMCP3424_HVS[ch] = 0;
			}

			trace = new List<int>();
			traceIce = new List<int>();
			traceFault = new List<int>();
		}

		/// <summary>
		/// Like startSimThread, but the panel thread does not keep the process alive: for hosts
		/// (the CAN port stand-in, tests) that end without stopping it.
		/// </summary>
		public void startBackgroundSimThread() {
			simThread=new Thread(new ThreadStart(SimThreadProc));
			simThread.IsBackground=true;
			simThread.Start();
		}

		/// <summary>
		/// Loads the trace of the trace file (getFileName) for a capture: from an .xtrc file the
		/// trace with this gain and pulse width (rules of loadXtrcTrace), from any other file the
		/// values of an XML list (<values><value>..</value>...</values>). A missing or unreadable
		/// file leaves the trace empty, so the capture reads zeros. The default file, when the
		/// working directory does not hold it, is taken from beside the program, where the
		/// build puts it.
		/// </summary>
		internal static void loadTrace(int gain, int pulseWidth) {
			string path = getFileName();
			if(fileName == null && !File.Exists(path)) {
				path = AppDomain.CurrentDomain.BaseDirectory + "\\Teststrecke\\TrfsEZT.xtrc";
			}
			trace.Clear();
			if(!File.Exists(path))
				return;
			try {
				if(path.EndsWith(".xtrc", StringComparison.OrdinalIgnoreCase)) {
					loadXtrcFile(path, gain, pulseWidth);
				} else {
					loadXmlFile(path);
				}
			} catch(XmlException) {
				trace.Clear();
			} catch(FormatException) {
				trace.Clear();
			} catch(IOException) {
				trace.Clear();
			}
		}
	}
}
