using System;
using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Stands in for the device hardware. It answers queued CAN commands with status messages and
    /// produces keep-alive voltage values from a scenario list.
    /// </summary>
    public class HardwareBackendSimulator : HardwareInterface 
    {
        private static readonly object m_Lock = new object();
        private static HardwareBackendSimulator m_Instance = null;

        public event EventHandler<CanMessageSendEventArgs> newCanMessageSend;
        public event EventHandler<CanMessageSendEventArgs> newCanMessageReceived;


        public static HardwareBackendSimulator getInstance()
        {
            // Support multithreaded applications through
            // 'Double checked locking' pattern which (once
            // the instance exists) avoids locking each
            // time the method is invoked
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new HardwareBackendSimulator();
                    }
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// The values are inverted here, with OFF equal to 1 and ON equal to 0.
        /// </summary>
        private enum ChargingSwitch
        {
            OFF = 1,
            ON = 0
        }

        private Queue<CanMessage> receivedMessages = new Queue<CanMessage>();
        
        private Random random = new Random();
        private bool hardwareAvailable = true;

        public HardwareBackendSimulator()
        {
            

        }

        /// <summary>
        /// Blocks forever, so it has to run on its own thread. Any exception drops the rest of that
        /// batch of processing, and the loop polls every 100 ms.
        /// </summary>
        public void run()
        {
            while (true)
            {
                try
                {
                    // The queue is filled by receiveMessage from the caller's thread and drained
                    // here without a lock.
                    while (receivedMessages.Count > 0)
                    {
                        executeMessage();
                    }
                }catch(Exception){
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        private void executeMessage()
        {
            CanMessage message = receivedMessages.Dequeue();
            switch (message.Cmd)
            {

                case (int)Const.CAN_CMD.CM_REQUEST_STATE:
                    // The first state request after ST_NOTHING reports that the self-test is done
                    // and moves to that state. Later requests report the current state.
                    if (currentHVState == Const.HVState.ST_NOTHING)
                    {
                        sendSelftestDone();
                    }
                    else
                    {
                        sendState();

                    }
                    break;

                case (int)Const.CAN_CMD.CM_HVOff:
                    {
                        sendHVOFF();
                        break;
                    }

                // The unit identifies itself to the host that acquires it.
                case (int)Const.CAN_CMD.CM_Aquire:
                    sendBoardInfo();
                    break;

                // A reset restarts the unit; the next state request reports the self-test.
                case (int)Const.CAN_CMD.CM_Boot:
                    currentHVState = Const.HVState.ST_NOTHING;
                    break;

                // With the settings the unit leaves its start-up and reports HV off.
                case (int)Const.CAN_CMD.CM_SetSettings:
                    sendHVOFF();
                    break;
            }
        }

        public void setScenario(List<double> values)
        {
            this.scenario = values;
        }

        public void turnHVSwitchOn()
        {
            countKA = 0;
            hvEnabled = true;
            sendKeepAlive();
        }

        public void turnHVSwitchOff() { hvEnabled = false;  }

        public void setHardwareAvailable(bool value) { hardwareAvailable = value; }

        public event EventHandler<KeepAlive> keepAliveEvent;

        #region Private

        private void sendKeepAlive() {            
            if(keepAliveEvent != null) {
                KeepAlive ka = new KeepAlive();
                // Replays scenario values one per keep-alive and then repeats the last value. An
                // empty scenario list throws here.
                ka.ActualVoltage = scenario == null ? actualVoltage : scenario.Count > countKA ? scenario[countKA++] : scenario[scenario.Count - 1];
                ka.ReferenceVoltage =  referenceVoltage;
                ka.HVEnabled =  hvEnabled;
                keepAliveEvent.Invoke(this, ka);
            }
        }

        private void sendBoardInfo()
        {
            int Command = (int)Const.Signal.SI_BOARDINFO;
            // Board info frames are 8 bytes long; all zero reads as firmware 0.0 on an H1.x board.
            byte[] data = new byte[8];
            CanMessage message = new CanMessage(Command, data);
            sendMessage(message);
        }

        /// <summary>
        /// The state change happens even when hardwareAvailable is false and no message is sent.
        /// </summary>
        private void sendSelftestDone() 
        {
            currentHVState = Const.HVState.ST_SELFTEST_DONE;
            int cmd = (int)Const.CAN_CMD.CM_Status;
            byte[] data = new byte[8];
            data[0] = (byte)currentHVState;
            sendMessage(new CanMessage(cmd, data));
        }

        private void sendHVOFF()
        {
            currentHVState = Const.HVState.ST_HVOFF;
            int cmd = (int)Const.CAN_CMD.CM_Status;
            byte[] data = new byte[8];
            data[0] = (byte)currentHVState;
            sendMessage(new CanMessage(cmd, data));
        }

        private void sendState()
        {
            int cmd = (int)Const.CAN_CMD.CM_Status;
            byte[] data = new byte[8];
            data[0] = (byte)currentHVState;
            sendMessage(new CanMessage(cmd, data));
        }

        /// <summary>
        /// The received event fires before the message is queued, and every message is accepted.
        /// The value 0 means no error.
        /// </summary>
        public int receiveMessage(CanMessage message)
        {
            if (newCanMessageReceived != null)
            {
                newCanMessageReceived(this, new CanMessageSendEventArgs(message));
            }
            receivedMessages.Enqueue(message);
            return 0; // ok: no error...
        }

        private double actualVoltage = 0;
        private double referenceVoltage = 0;
        private bool hvEnabled = false;

        private int countKA = 0;
        private List<double> scenario = null;

        private Const.HVState currentHVState = Const.HVState.ST_HVOFF;
        
        /// <summary>
        /// send given message if hardware available
        /// </summary>
        /// <param name="message">CanMessage to send</param>
        private void sendMessage(CanMessage message)
        {
            // Simulates unplugged hardware. Outgoing messages are silently dropped while the
            // internal state still changes.
            if (!this.hardwareAvailable)
            {
                return; // do nothing...
            }
            if (this.newCanMessageSend != null)
            {
                this.newCanMessageSend(this, new CanMessageSendEventArgs(message));
            }
        }

        private long enableHVTimeStamp;

        public void enableHV()
        {
            this.enableHVTimeStamp = DateTime.Now.Ticks;
        }

        public void hvStrikerOn()
        {
        }

        public void hvStrikerOff()
        {
        }

        public void setReferenceValue(double value)
        {
            this.referenceVoltage = value;
        }

        #endregion



        /// <summary>
        /// The explicit interface event wraps the same backing delegate as the public event. The
        /// first subscriber is assigned directly, and later subscribers lock on the current
        /// delegate instance.
        /// </summary>
        event EventHandler<KeepAlive> HardwareInterface.keepAliveEvent
        {
            add 
            {
                if (keepAliveEvent != null)
                {
                    lock (keepAliveEvent)
                    {
                        keepAliveEvent += value;
                    }
                }
                else
                {
                    keepAliveEvent = value;
                }
            }
            remove 
            {
                if (keepAliveEvent != null)
                {

                    lock (keepAliveEvent)
                    {
                        keepAliveEvent -= value;
                    }
                }
            }
        }
    }
}
