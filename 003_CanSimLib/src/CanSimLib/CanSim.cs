/*
 * Runs the tray firmware in a background thread and exchanges CAN messages with it through the
 * shared static cmdObjects list. The thread calls the firmware timer interrupt about every 16 ms
 * and its main loop on every pass. It sleeps 15 ms when both sendTdr flags are zero. A caller must
 * call getNextMessageOutId before getNextMessageOutData, because the id call is what copies the
 * data into TrayFirmware.outData.
 */
using System;
using System.Threading;
using System.Collections;

namespace CanSimLib
{

	/// <summary>
	/// main class of the CAN simulation
	/// </summary>
	public class CanSim
	{
		public static Mutex mut;
		private Thread simThread;
		private static bool abort=false;

		//needed globals
		public static readonly ArrayList cmdObjects = new ArrayList();



		public CanSim()
		{
			mut = new Mutex();
			TrayFirmware.mainInit();

			// The thread loops on SimThreadProc until abort is set, and it does not start until
			// startSimThread is called.
			simThread = new Thread(delegate() { while (!abort) SimThreadProc(); });
		}

		public void startSimThread() {
			simThread.Start();
		}
		public void abortSimThread() {
			abort=true;
			simThread.Abort();
			simThread.Join();
		}
        private static DateTime nextIncrement;

        public static void SimThreadProc() {
			// nextIncrement starts at DateTime.MinValue, so the first pass fires the timer tick at
			// once.
			if(DateTime.Compare(DateTime.Now,nextIncrement)> 0) {
				TrayFirmware.TIMER0_OVF_vect();
				DateTime now = DateTime.Now;
				nextIncrement = now.AddMilliseconds(16);
				
			}
			TrayFirmware.mainLoop();
			if(TrayFirmware.sendTdrStart == 0 && TrayFirmware.sendTdrFrame == 0) {
                Thread.Sleep(15);
			}
			
		}

		/// <summary>
		/// The message goes into the first entry with cmd 4 and status 1, and that entry's status
		/// becomes 0. Returns 1 if such an entry was found, otherwise 0.
		/// </summary>
		public ushort tryToPutMessageIn(ushort id, ulong data) {

			int index = 0;
			Cmd cmd;
			
			for(index=0;index<cmdObjects.Count;index++) {
				cmd = (Cmd)cmdObjects[index];
				if(cmd.cmd==4 && cmd.status==1) {
					break;
				}
			}
			if(index < cmdObjects.Count)
			{
				Cmd c = (Cmd)cmdObjects[index];
				c.id = id;
				c.data = data;
				c.status = 0;
				return (ushort) 1;

			}
			return (ushort) 0;
		}

		/// <summary>
		/// A return of 0 means either that no message is pending or that the pending message has id
		/// 0.
		/// </summary>
		public ushort getNextMessageOutId() {
			
			int index;
			ushort id=0;
			
			Cmd cmd=null;


			for(index=0;index<cmdObjects.Count;index++) {
				cmd = (Cmd) cmdObjects[index];
				if(cmd.cmd==1 && cmd.status==1) {
					break;
				}
			}

			if(index < cmdObjects.Count)
				
			{
				id = ((Cmd)cmdObjects[index]).id;
				// The data waits in TrayFirmware.outData until getNextMessageOutData reads it, and the
				// next successful call overwrites it.
				TrayFirmware.outData = ((Cmd)cmdObjects[index]).data;
				((Cmd)cmdObjects[index]).status = 0;

				return id;

			}
			return (ushort) 0;
		}
		
		public ulong getNextMessageOutData() {
			ulong tmp;
			tmp = TrayFirmware.outData;
			return tmp;
		}
	}
}
