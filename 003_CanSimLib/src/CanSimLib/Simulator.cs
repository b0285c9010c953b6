using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Xml;


namespace CanSimLib
{
	/// <summary>
	/// Simulator for the fault currents
	/// </summary>
	public partial class Simulator
	{
		private Thread simThread;
		private static Simulator instance;
		private static Mutex mut;
		private static byte hvOnButtonPressed                   = 0;

		//HVOFF signal is only active as long as the HVON button is pressed
		private static bool charging=false;

		//lights ( HVON & HVOFF buttons) should flicker. lightsHvOn true means lights are off
		private static bool lightsHvOn=false;
		private static bool lightsHvOff=false;

		//emergency switch      
		private static bool bOnOff=false;
		private static int onOffTimeLag=0;
		
		//discharge striker
		private static bool bOpen=false;

		private static byte ucKv=0;

		private static bool fileDirectSet=false;

		private static bool faultTrace;
		private static bool iceTrace;
		private static bool breakDownOccured;

		private static XmlNode traceContainer;

		static Simulator() {
			initParts();
		}

		// i2c MCP3424 
		private static Dictionary<byte,byte> i2cDS3501;

		private static byte configMCP3424_PWR;
		private static byte configMCP3424_HVS;

		private static List<int> trace;
		private static List<int> traceIce;
		private static List<int> traceFault;
		
		/// <summary>
		/// contains the pwr supply values
		/// </summary>
		private static Dictionary<byte,ushort> ADvaluesMCP3424_PWR;

		/// <summary>
		/// contains the hv supply values
		/// </summary>
		private static Dictionary<byte,ushort> ADvaluesMCP3424_HVS;

		/// <summary>
		/// Polls every 20 ms. It derives the HV state from port bits and updates HVS channels 0, 1
		/// and 3, with no lock on mut.
		/// </summary>
		private static void SimThreadProc() {
			byte ucBkwPwrOn;
			byte flag;
			uint data;
			uint maxValue;
			uint decreasingValue;
			DateTime time=DateTime.Now;

			while(true) {
				//if one bit set of MCP3424 reset SIM (ICSP programming issue)
				if((configMCP3424_PWR & 0x80) == 0x80) {
					configMCP3424_PWR = (byte)(configMCP3424_PWR & 0x7F);
				}
				if((configMCP3424_HVS & 0x80) == 0x80) {	
					configMCP3424_HVS = (byte)(configMCP3424_HVS & 0x7F);
				}

				// backfeed power switch on ?
				ucBkwPwrOn = (byte)(TrayFirmware.PORTA & 2);

				//set key switch key is in and backfeed switch closed
				if(ucBkwPwrOn != 0 && (TrayFirmware.PINC & 8) != 0) {
					flag = 1;
				} else {
					flag = 0;
				}

				// unit switched on and emergency released
				if(flag != 0 && (TrayFirmware.PINA & 16)  != 0) {
					flag = 1;
				} else {
					flag = 0;
				}

				// unit switched on and untit not in reset position
				if(flag != 0 && (TrayFirmware.PINA & 8) != 0) {
					flag = 1;
				} else {
					flag = 0;
				}

				//unit switched on and HV not switched off
				if(flag != 0 && (TrayFirmware.PINE & 16) != 0) {
					flag = 1;
				} else {
					flag = 0;
				}

				// By here flag is 1 only if PORTA bit 1, PINC bit 3, PINA bits 4 and 3 and PINE
				// bit 4 are all set. Losing any one of them while PINF bit 3 is set drops the HV
				// state and zeroes channels 0 and 3.
				if((TrayFirmware.PINF & 8) != 0 && flag == 0) {
					TrayFirmware.PINF =(byte) (TrayFirmware.PINF& ~(byte) 0x08);
					ADvaluesMCP3424_HVS[0]= (ushort) 0;
					ADvaluesMCP3424_HVS[3]= (ushort) 0;
					lightsHvOn = false;
					lightsHvOff=false;

				}
				
				//HV-switch on and backfeed power is on
				if(flag != (byte) 0) {

					// switch on unit
					if(hvOnButtonPressed != 0) {
						// turn off "HV ON" light
						lightsHvOn = false;
						lightsHvOff =true;
						// PINF bit 3 stays set after the button is released, until flag drops.
						TrayFirmware.PINF = (byte) (TrayFirmware.PINF| (byte) 0x08);

						// set high voltage
						ADvaluesMCP3424_HVS[0] = (ushort) 3500;
						// Holding HV ON re-arms breakdown tracking on every pass.
						TrayFirmware.breakDownWait = 0;
						setbreakDownOccured(0);

						// high voltage ready
					} else {
						lightsHvOn= true;
					}
				} else {
					lightsHvOn=false;
					lightsHvOff=false;
				}

				// charge discharging unit
				if((TrayFirmware.PINF & 8) != 0) {
					lightsHvOn= false;
				
					// Key 9 must exist in i2cDS3501. For example, 3500 * 64 / 127 = 1763, plus 2
					// gives 1765, and 3500 * 127 / 127 gives 3502.
					maxValue = (uint) (ADvaluesMCP3424_HVS[0] * i2cDS3501[9] / 127);
					maxValue = maxValue + 2;

					
					if(ADvaluesMCP3424_HVS[3] < maxValue - 10 &&((TrayFirmware.PORTA & 4) > 0)) {
                        
						if (TrayFirmware.IsegDualStageHvPS != (byte)0 && (TrayFirmware.PORTG & 1) > 0) // dual stage HV supply
						{
							// The dual stage halves channel 1, so 3500 becomes 1750.
							ADvaluesMCP3424_HVS[1] = (ushort) (ADvaluesMCP3424_HVS[0] / 2);
						}
						else
						{
							ADvaluesMCP3424_HVS[1] = ADvaluesMCP3424_HVS[0];
						}
						
						// Charge steps happen at most once per 100 ms, counted from the last step
						// rather than from the 20 ms loop tick.
						DateTime nextStep = time.AddMilliseconds(100);
						if(DateTime.Compare(DateTime.Now,nextStep)>0)
						{
							if (TrayFirmware.IsegDualStageHvPS != (byte)0 && (TrayFirmware.PORTG & 1) > 0) // dual stage HV supply
							{
								ADvaluesMCP3424_HVS[1] = (ushort) (ADvaluesMCP3424_HVS[0] / 2);
							}
							else
							{
								ADvaluesMCP3424_HVS[1] = ADvaluesMCP3424_HVS[0];
							}

							data = ADvaluesMCP3424_HVS[3];
							// With maxValue 3502 the charge rises by 100 per step and hits its cap
							// of 3492 on the 35th step, about 3.5 s.
							if(maxValue < 30) {
								data = data + 10;
							} else {
								data = data + 100;
							}

							if(data > maxValue - 10) {
								data = maxValue - 10;
								ADvaluesMCP3424_HVS[1] = (ushort) 0;
							}

							// With PORTA bit 6 clear the charge is limited. Without bOpen it is 0.
							// Otherwise it is capped at ucKv percent of channel 0, for example
							// 3500 * 40 / 100 = 1400. A sixth capped step in a row (about 0.6 s)
							// flags a breakdown and drops the charge to 0.
							if((TrayFirmware.PORTA & 64) == 0) {
							
								if(!bOpen) {
									data = 0;
								} else {
									decreasingValue = (uint)(ADvaluesMCP3424_HVS[0] * ucKv / 100);
									if(data > decreasingValue) {
										data = decreasingValue;
										
										TrayFirmware.breakDownWait+=1;
										if(TrayFirmware.breakDownWait>5) {
											setbreakDownOccured((byte)1);
											data = 0;
										}
									} else {
										TrayFirmware.breakDownWait=0;
									}
								}
							}
							ADvaluesMCP3424_HVS[3] = (ushort) data;
							time=DateTime.Now;
							
						}
						
						
					} else {
						// Channel 1 reads 0 once the charge reaches its top (maxValue - 10, where
						// the steps above cap it) or PORTA bit 2 is clear.
						ADvaluesMCP3424_HVS[1] = (ushort) 0;
					}
				}

				// break because of electrical breakdown
				if((TrayFirmware.PORTA & 64) == 0) {
					
					// This check runs on every 20 ms pass, not only on 100 ms steps, so a charge
					// above the ucKv limit drops at once and flags a breakdown.
					if(!bOpen)
						ADvaluesMCP3424_HVS[3] = (ushort)0;
					else {
						decreasingValue = (uint)(ADvaluesMCP3424_HVS[0] * ucKv / 100);

						if(ADvaluesMCP3424_HVS[3] > decreasingValue) {
							ADvaluesMCP3424_HVS[3] = (ushort)0;
							setbreakDownOccured((byte)1);
						}
					}
				}

				// discharging unit discharges
				if((TrayFirmware.PORTA & 4) == 0) {
					// Discharge overrides any charge set earlier in the same pass.
					ADvaluesMCP3424_HVS[3] = (ushort)0;
				
				}
			
				// After setOnOff releases, PINC bit 6 stays set for 100 passes, about 2 s at 20 ms
				// per pass.
				if(onOffTimeLag > 0 && !bOnOff) {
					onOffTimeLag--;
					if(onOffTimeLag == 0)
						TrayFirmware.PINC =(byte)(TrayFirmware.PINC & ~(byte)64);
				}

			Thread.Sleep(20);
			}

		}

		/// <summary>
		/// Lädt die Tracedaten des Xtrc Formates aus dem Textknoten von XmlNode -> Arraylist trace
		/// </summary>
		/// <param name="gainToLoad">Die Gain der zu ladenden Tracedaten</param>
		/// <param name="pulseToLoad">Die PulseWith der zu ladenden Tracedaten</param>
		/// <returns>Gibt 0 zurück, wenn keine Tracedaten vorhanden sind, sonst 1</returns>
		
		private static byte loadXtrcTrace(int gainToLoad, int pulseToLoad) {
			// Choice order: exact gain and pulseWidth match, then the last child matching gain
			// only, then the first child. Every child must be an element with numeric attributes,
			// or the cast or Convert throws.
			XmlElement traceData = null;
			XmlElement traceChild = null;
			int i;
			
				
			//No Data --> return error
			if(traceContainer == null || !traceContainer.HasChildNodes )
				return (byte)0;
				
			traceData = null;

			//Search traceData in traceContainer with matching gain and pulseWidth
			for(i = 0; i < traceContainer.ChildNodes.Count; ++i) {
				traceChild =(XmlElement) traceContainer.ChildNodes[i];
				int gain = Convert.ToInt32(traceChild.GetAttribute("gain"));
				int pulseWidth = Convert.ToInt32(traceChild.GetAttribute("pulseWidth"));
				if(gain == gainToLoad && pulseWidth == pulseToLoad) {
					traceData = traceChild;
					break;
				}
				if(gain == gainToLoad) {
					traceData = traceChild;
				}
			}

			// no traceData found, use first trace data
			if(traceData == null)
				traceData = (XmlElement)traceContainer.FirstChild;


			// Clearing first means a load replaces the previous trace entirely.
			trace.Clear();
			
			// convert hex. values and load into trace
			try {

				
				// Text is read as hex byte pairs, so "0A7F" gives 10 and 127. An odd length or a
				// non-hex pair empties the trace, and 1 is returned either way.
				for(i = 0; i < traceData.InnerText.Length; i += 2) {

					trace.Add(Convert.ToInt32(traceData.InnerText.Substring(i, 2), 16));

				}
			} catch(Exception) {
			
				trace.Clear();
			}
			return (byte)1;

		}

		// loads the xtrc file. tries to load the trace where gain and pulse width match,
		// otherwise the first trace in the file will be loaded
		/// <summary>
		/// Lädt eine Xtrc Datei mit Tracedaten, welche die gesuchten Werte für gain und pulseWidth besitzt
		/// -falls es diese nicht gibt: wird die erste vorhandene Spur geladen
		/// </summary>
		/// <param name="path">Pfad+Dateiname</param>
		/// <param name="gainToLoad">Die Gain die zu ladene Tracedaten besitzen müssen (-> wird mit Xmlattribut gain verglichen)</param>
		/// <param name="pulseToLoad">Die Pulsweite die zu ladene Tracedaten besitzen müssen (-> wird mit Xmlattribut pulseWidth verglichen)</param>
		private static void loadXtrcFile( string path, int gainToLoad, int pulseToLoad) {
			
			
			if(path == null || path.Length == 0)
				return;
			
			XmlDocument doc = null;
			doc=new XmlDocument();
			// No external DTDs or entities are fetched while loading.
			doc.XmlResolver=null;
			doc.Load(path);
		

			// Only a document with exactly two top-level nodes, the first named "xml", is used.
			// Otherwise trace and traceContainer are left as they were.
			if(doc.HasChildNodes && doc.FirstChild.Name == "xml" && doc.ChildNodes.Count == 2)
			{
				// first ChildNode is always <xml> => take to ChildNode
				traceContainer = null;
				if(doc.ChildNodes[1].HasChildNodes)
				{
					traceContainer =	doc.ChildNodes[1];
					loadXtrcTrace(gainToLoad, pulseToLoad);
				}
			
			}
		
		}

		/// <summary>
		/// Lädt eine XML-Datei (<values><value></value>....</values>)
		/// </summary>
		/// <param name="path"></param>
		private static void loadXmlFile(string path) {
			// Appends decimal text nodes to trace without clearing it. A non-numeric text throws
			// and leaves the values already read in trace.
			if(path == null || path.Length == 0)
				return;
			
			XmlTextReader reader = null;
			reader=null;

			try {
				reader=new XmlTextReader(path);
                reader.WhitespaceHandling=WhitespaceHandling.None;
                reader.XmlResolver=null;
                

                while(reader.Read()){
                XmlNodeType nType=reader.NodeType;
                if(nType !=XmlNodeType.Text) 
                continue;
                int value=Convert.ToInt32(reader.Value);
                trace.Add(value);
                } 
			} finally {
				if(reader!=null) {
					reader.Close();
				}
			}
			
		}

		private static void loadICETrace(String iceFileName)
		{
			XmlTextReader reader = null;
			string icePath = null;

			//construct path
			reader=null;
			// The path is resolved against the working directory at call time. A missing file
			// leaves traceIce unchanged.
			icePath=Directory.GetCurrentDirectory();		
			
			icePath = icePath+ "\\Teststrecke\\" + iceFileName;
			
			if(!File.Exists(icePath))
				return;
			
			traceIce.Clear();
			
			try {
				reader=new XmlTextReader(icePath);
                reader.WhitespaceHandling=WhitespaceHandling.None;
                reader.XmlResolver=null;
				
				while(reader.Read()){
					XmlNodeType nType=reader.NodeType;
					if(nType !=XmlNodeType.Text) 
						continue;
					int value=Convert.ToInt32(reader.Value);
					traceIce.Add(value);
				} 
			} finally {
				if(reader!=null) {
					reader.Close();
				}
			}
		}


		public static Simulator getInstance() {
			// mut is created on first use. The setters below lock it, so an instance must be
			// obtained before any setter runs.
			if(mut == null) {
				mut = new Mutex();
			}
			mut.WaitOne();

			if(instance == null) {
				instance = new Simulator();
			}
			
			mut.ReleaseMutex();
			return instance;
		}

		public void startSimThread() {
			// Each call creates a new thread, and abortSimThread stops only the latest one.
			simThread=new Thread(new ThreadStart(SimThreadProc));
			simThread.Start();
		}
		public void abortSimThread() {
			if(simThread == null)
				return;

			simThread.Abort();
			simThread.Join();
		}

		public void setDSS3501_Temperatur(byte value) {
			mut.WaitOne();
            i2cDS3501[12] = value;
			
			mut.ReleaseMutex();
		}

		public void setDSS3501_Voltage(byte value) {
			mut.WaitOne();
            i2cDS3501[14] = value;

			mut.ReleaseMutex();
		}

		public void setMCP3424_PWR_Voltage(byte ch, ushort value) {
			mut.WaitOne();
			ADvaluesMCP3424_PWR[ch] = value;
			mut.ReleaseMutex();
		}

		public void setMCP3424_HVS_Voltage(byte ch, ushort value) {
			mut.WaitOne();
			ADvaluesMCP3424_HVS[ch] = value;
			mut.ReleaseMutex();
		}

		public void setFOhm(byte b) {
			mut.WaitOne();
			if(b != (byte) 0) {
				TrayFirmware.PINC = (byte)(TrayFirmware.PINC | 0x08);
			} else {
				TrayFirmware.PINC = (byte)(TrayFirmware.PINC & ~ (byte) 0x08);
			}
			mut.ReleaseMutex();
		}

		public void setExtSC(byte b) {
			mut.WaitOne();
			if(b != 0) {
				TrayFirmware.PINF = (byte)(TrayFirmware.PINF|0x04);
			} else {
				TrayFirmware.PINF = (byte)(TrayFirmware.PINF & ~ (byte) 0x04);
			}
			mut.ReleaseMutex();
		}

		public void setBackfeed(byte b) {
			mut.WaitOne();
			if(b != 0) {
				TrayFirmware.PIND = (byte) (TrayFirmware.PIND| 0x08);
			} else {
				TrayFirmware.PIND = (byte) (TrayFirmware.PIND& ~ (byte) 0x08);
			}
			mut.ReleaseMutex();
		}

		public void setKeySwitch(byte b) {
			mut.WaitOne();
			if(b != (byte) 0) {
				TrayFirmware.PINA = (byte) (TrayFirmware.PINA| 0x10);
			} else {
				TrayFirmware.PINA = (byte) (TrayFirmware.PINA& ~ (byte) 0x10);
			}
			mut.ReleaseMutex();
		}

		public void setEmergency(byte b) {
			mut.WaitOne();
			if(b != (byte) 0) {
				TrayFirmware.PINA = (byte) (TrayFirmware.PINA| 0x08);
			} else {
				TrayFirmware.PINA = (byte) (TrayFirmware.PINA& ~ (byte) 0x08);
			}
			mut.ReleaseMutex();
		}

		public void setOnOff(byte b) {
			mut.WaitOne();
			if(b>0) {
				// Pressing sets PINC bit 6 at once and reloads the countdown. Releasing leaves the
				// bit for SimThreadProc to clear after 100 passes.
				onOffTimeLag=100;
				TrayFirmware.PINC = (byte) (TrayFirmware.PINC| 0x40);
				bOnOff = true;
			}
			if(b==0) {
				bOnOff=false;
			}

			mut.ReleaseMutex();

		}

		public void setHVOn(byte b) {
			mut.WaitOne();
			// SimThreadProc applies HV ON on every pass while this is non-zero.
			hvOnButtonPressed = b;
			mut.ReleaseMutex();
		}

		public void setHVOff(byte b) {
			mut.WaitOne();
			if(b != 0) {
				TrayFirmware.PINE =(byte) (TrayFirmware.PINE| 0x10);
			} else {
				TrayFirmware.PINE = (byte) (TrayFirmware.PINE& ~ (byte) 0x10);
			}
			mut.ReleaseMutex();

			}

		

		public byte lightsHvOnButton() {	

			return lightsHvOn?(byte)1:(byte)0;
		}

		public byte lightsHvOffButton() {
			
			return lightsHvOff?(byte)1:(byte)0;
		}

		public byte dischargeStrikerOpen() {
			byte b;
			b=((byte)((TrayFirmware.PORTA & 4) >0?(byte)1:(byte)0));
			return b;
		}

		public byte hvStrikerOpen() {
			return (((TrayFirmware.PORTA & 64)>0)? (byte)1 : (byte)0);
		}
		 
		public byte backfeedSwitchClosed() {
			return (((TrayFirmware.PORTC & 16) > 0)?(byte)1 : (byte)0);
		}

		public byte backfeedDisabled() {
			return (((TrayFirmware.PORTC & 4) >0)) ? (byte)1 : (byte)0;
		}

		public byte HpdInhibit() {
			return (((TrayFirmware.PORTD & 128) >0) ? (byte)1:(byte) 0);
		}

		public byte HpdMode() {
			return (((TrayFirmware.PORTG & 1) > 0) ? (byte)1 : (byte)0);
		}

		public byte switchUnitOff() {
			// Returns 1 only when PORTA bit 0 is an output (DDRA bit 0) driven low.
			return (byte)((((TrayFirmware.PORTA & 1) == 0) && ((TrayFirmware.DDRA & 1) != 0))? 1 : 0);
		}

		public byte motorDirect() {
			return TrayFirmware.state_getDirectPos();
		}

		public byte motorArm() {
			return TrayFirmware.state_getArmPos();
		}

		public byte motorParallel() {
			return TrayFirmware.state_getParPos();
		}

		public byte motorSerial() {
			return TrayFirmware.state_getSerPos();
		}

		private static string fileName;

		public static void setFileName(String path) {
			fileName = path;
			fileDirectSet=true;
		}

		public static string getFileName() {
			string absPath = null;

			// The default is rebuilt from the working directory on every call.
			if(fileName == null) {
				absPath = "TrfsEZT.xtrc";
				absPath = Directory.GetCurrentDirectory()+ "\\Teststrecke\\"+absPath;
				return absPath;
			} else {
				return fileName;
			}

		} 

		public void write_i2cDS3501(byte addr, byte value) {
			mut.WaitOne();
            i2cDS3501[addr] = value;
			mut.ReleaseMutex();
		}

		public byte read_i2cDS3501(byte addr) {
			mut.WaitOne();
            byte b =0;
			if(i2cDS3501.ContainsKey(addr))
			{
               b= i2cDS3501[addr];
			}
			mut.ReleaseMutex();
			return b;
		}

		public void write_i2cMCP3424_PWR(byte value) {
			mut.WaitOne();
			configMCP3424_PWR = value;
			mut.ReleaseMutex();
		}

		public byte read_i2cMCP3424_PWR(byte addr) {
			mut.WaitOne();
			
			byte ret=0;
			// Config bits 5 and 6 pick the channel, so 0x40 selects channel 2, which must exist as
			// a key. Addr 0 and 1 return the high and low bytes, so 3500 gives 0x0D and 0xAC. Addr
			// 2 echoes the config, and any other addr gives 0.
			byte channel = (byte) ((configMCP3424_PWR >> 5) & 3);
			switch(addr) {
				case 0: ret = (byte) (ADvaluesMCP3424_PWR[channel]>> 8);	break;
				case 1: ret = (byte) (ADvaluesMCP3424_PWR[channel] & 0xff);  break;
				case 2: ret = configMCP3424_PWR; break;
			}
			mut.ReleaseMutex();
			return ret;
		}

		public void write_i2cMCP3424_HVS(byte value) {
			mut.WaitOne();
			configMCP3424_HVS = value;
			mut.ReleaseMutex();
		}

		public byte read_i2cMCP3424_HVS(byte addr) {
			mut.WaitOne();
			byte ret =0;
			// Same channel and byte layout as read_i2cMCP3424_PWR.
			byte channel = (byte) ((configMCP3424_HVS >> 5) & 3);

			switch(addr) {
				case 0: ret = (byte)(ADvaluesMCP3424_HVS[channel] >> 8);  break;
				case 1: ret = (byte) (ADvaluesMCP3424_HVS[channel] & 0xff); break;
				case 2: ret = configMCP3424_HVS; break;
			}
			mut.ReleaseMutex();
			return ret;

			}

		// return value on position index
		public static int getSampleValue(int index) {
			int tmp, val;

			// fault simulation !!!
			if(iceTrace) {
				if(index >= traceIce.Count) {
					val= 0;
				} else {
				tmp = traceIce[index] + 127;

				if(tmp < 0)
					tmp = 0;
				val = tmp;}
			} else if(faultTrace && traceFault.Count>0) {
				if(index >= traceFault.Count) {
					val= 0;
				}  else {
					tmp = traceFault[index] + 127;
					
					if(tmp < 0)
						tmp = 0;

					val= tmp;
				}
			} else {
				// Past index 1800, reading beyond the trace repeats its last sample instead of
				// giving 0.
				if(index > 1800 && index >= trace.Count && trace.Count > 0)	// 30ms pretrigger
					index = trace.Count - 1;

				if(index < trace.Count) {
					tmp = trace[index];

					// The loss ramps up after sample 215 and is capped at 50 bits. Index 240 gives
					// 25, so 75 is subtracted after a breakdown, and from 265 on, 150.
					int bitsToZero = index - 215;		// about 1uH
							
					if(bitsToZero > 50)
						bitsToZero = 50;
							
					if(faultTrace)
						tmp = tmp - 20;	// take fault current into consideration

					if(faultTrace && breakDownOccured && index > 215 && bOpen && ucKv > 0) {

						tmp = tmp - bitsToZero * 3;				
					}
					
					if(tmp < 0)
						tmp = 0;

					val = tmp;
				} else {
					val = 0;
				}
			}
			return val;
		}

		public static void enableFaultTrace(byte b) {
			string iceFilename=null;
			// 1 selects the fault trace, 2 the ICE trace, and any other value neither. The ICE
			// file is reloaded every time 2 is given.
			faultTrace = (b == 1) ? true : false;
			iceTrace = (b == 2) ? true : false;
			
			if(iceTrace) {
				 iceFilename = "ICE.xml";	// can be changed ...
				 loadICETrace(iceFilename);
			}
		}
		
		public static void setbreakDownOccured(byte b) {
			// Any non-zero b sets the flag.
			breakDownOccured=((b>0)?true:false);
		}

		public static byte breakdownOccurred() {
			return (byte)(breakDownOccured? 1:0);
		}

		public void setIsegDualStageHvPS(byte b) {
			mut.WaitOne();
			// Any non-zero b is stored as 1.
			TrayFirmware.IsegDualStageHvPS = (b > 0) ? (byte) 1: (byte) 0;
			mut.ReleaseMutex();
		}
		
		/// <summary>
		/// Same loading rules as loadICETrace, but for traceFault.
		/// </summary>
		public static void loadFaultTrace(String faultFileName)
		{
			XmlTextReader reader = null;
			string faultPath = null;

			//construct path
			reader=null;
			faultPath=Directory.GetCurrentDirectory();		
			
			faultPath = faultPath+ "\\Teststrecke\\" + faultFileName;
			
			if(!File.Exists(faultPath))
				return;
			
			traceFault.Clear();

			try {
				reader=new XmlTextReader(faultPath);
				reader.WhitespaceHandling=WhitespaceHandling.None;
				reader.XmlResolver=null;
				
				while(reader.Read()){
					XmlNodeType nType=reader.NodeType;
					if(nType !=XmlNodeType.Text) 
						continue;
					int value=Convert.ToInt32(reader.Value);
					traceFault.Add(value);
				} 
			} finally {
				if(reader!=null) {
					reader.Close();
				}
			}
		
		}

		
	}
}
