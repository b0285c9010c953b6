using System;
using System.Threading;

using FS.NetDCU.CanPort;

namespace etray_core
{
    /// <summary>
    /// The program's end of the CAN link to the control board and the TDR board. Commands go out
    /// through sendMessage; every received frame is raised as receivedCANMessages, and the frames
    /// of a TDR transfer are assembled into TDR blocks (receivedTdrTrace) or multishot blocks
    /// (MultishotRxStart, MultishotBlockReceived). With Settings.SimulateBackend the bus is the
    /// HardwareBackendSimulator, otherwise the CAN port of the board (see BridgeConnector).
    /// </summary>
    public class BackendConnector : IMessageTransmitter, ITDRTransceiver
    {
        /// <summary>
        /// State of the bus link: UNDEFINED before the start, INIT while starting, RUNNING when
        /// frames flow, ERROR when the CAN port could not be opened.
        /// </summary>
        public enum ReaderWriterStates
        {
            UNDEFINED,
            INIT,
            RUNNING,
            ERROR
        }

        /// <summary>
        /// Identifier bit of the frames that carry the samples of a legacy TDR trace; the low bits
        /// hold the frame number within the trace.
        /// </summary>
        private const uint TDR_FRAME_FLAG = 1024;
        private const uint TDR_FRAME_INDEX_MASK = TDR_FRAME_FLAG - 1;

        /// <summary>
        /// Largest number of frames a TDR start can announce (the count is sent minus one in one
        /// byte).
        /// </summary>
        private const int MAX_TDR_FRAMES = 256;

        public event EventHandler<CanEventArgs> receivedCANMessages;
        public event EventHandler<CanMessageSendEventArgs> sentCANMessages;
        public event EventHandler<TDRTraceEventArgs> receivedTdrTrace;
        public event EventHandler<MultishotTraceInfoEventArgs> MultishotRxStart;
        public event EventHandler<MultishotBlockEventArgs> MultishotBlockReceived;

        private readonly BridgeConnector bridge;
        private long lastMessageSend;

        // legacy TDR transfer: frames announced by the last TDR start, samples of the trace
        private int tdrFramesExpected = MAX_TDR_FRAMES;
        private readonly byte[] tdrSamples = new byte[MAX_TDR_FRAMES * Const.TdrBytePerFrame];

        // multishot transfer in progress
        private MultishotBlockBuilder msBlockBuilder;

        public BackendConnector()
        {
            HardwareInterface simulator = null;
            if (SettingsSingleton.getInstance().SimulateBackend)
            {
                simulator = HardwareBackendSimulator.getInstance();
            }
            this.bridge = new BridgeConnector(simulator, this.handle_frameReceived);
        }

        /// <summary>
        /// The bus underneath; HardwareController starts it and switches its bit rate.
        /// </summary>
        public BridgeConnector Bridge
        {
            get { return bridge; }
        }

        /// <summary>
        /// Set while the board runs its bootloader. Bootloader commands go out with exactly the
        /// bytes given (the bootloader reads the frame length), and received frames are passed on
        /// without looking for TDR data in them. Outside ISP mode every command is 8 bytes long.
        /// </summary>
        public bool IspMode { get; set; }

        /// <summary>
        /// Set when another host has acquired the board (SI_Aquire); the program then only
        /// listens.
        /// </summary>
        public bool Remote { get; set; }

        /// <summary>
        /// Time of the last successful send, in DateTime ticks.
        /// </summary>
        public long LastMessageSend
        {
            get { return Interlocked.Read(ref lastMessageSend); }
        }

        /// <summary>
        /// Sends the message with its command number as CAN identifier. Returns that identifier,
        /// or -1 when the bus is not running or refused the frame.
        /// </summary>
        public int sendMessage(CanMessage message)
        {
            byte[] data = message.Data ?? new byte[0];
            if (!IspMode)
            {
                byte[] frame = new byte[8];
                Array.Copy(data, frame, Math.Min(data.Length, frame.Length));
                data = frame;
            }
            if (!bridge.write((uint)message.Cmd, data))
            {
                TraceMonitor.Write("CAN(S) failed: " + message.ToString());
                return -1;
            }
            Interlocked.Exchange(ref lastMessageSend, DateTime.Now.Ticks);
            EventHandler<CanMessageSendEventArgs> sent = sentCANMessages;
            if (sent != null)
            {
                sent(this, new CanMessageSendEventArgs(message));
            }
            return message.Cmd;
        }

        /// <summary>
        /// Called by the bridge for every received frame.
        /// </summary>
        private void handle_frameReceived(CanEvent canEvent)
        {
            EventHandler<CanEventArgs> received = receivedCANMessages;
            if (received != null)
            {
                CanEventArgs cea = new CanEventArgs();
                cea.CanEvent = canEvent;
                received(this, cea);
            }
            if (IspMode || canEvent.data.msg == null)
            {
                return;
            }
            uint id = canEvent.data.id;
            byte[] data = canEvent.data.msg;
            if ((id & TDR_FRAME_FLAG) != 0)
            {
                addTdrFrame((int)(id & TDR_FRAME_INDEX_MASK), data);
                return;
            }
            switch ((Const.Signal)id)
            {
                case Const.Signal.SI_TDRSTART:
                    startTdrTransfer(IOBoard.TDRStart.fromDataMessage(data));
                    break;
                case Const.Signal.SI_MULTISHOT_TX_START:
                    startMultishotTransfer(data);
                    break;
                case Const.Signal.SI_MULTISHOT_FRAME:
                    if (msBlockBuilder != null && data.Length >= 8)
                    {
                        msBlockBuilder.AddFrame(data);
                    }
                    break;
            }
        }

        #region legacy TDR transfer

        /// <summary>
        /// A TDR start announces how many 8-byte frames of samples follow. A live capture may send
        /// only the frames from the first changed one on.
        /// </summary>
        private void startTdrTransfer(IOBoard.TDRStart tdrStart)
        {
            tdrFramesExpected = Math.Min(tdrStart.Frames, MAX_TDR_FRAMES);
        }

        /// <summary>
        /// Stores the frame in the trace and raises the block of Const.TdrFramesPerBlock frames it
        /// belongs to when that block is complete, or when the last announced frame has arrived.
        /// The trace is kept between transfers, so a block of a partly resent trace carries the
        /// earlier samples of the frames that were not resent. BlockAddress is the offset of the
        /// block's first sample in the trace, Length the number of samples in it.
        /// </summary>
        private void addTdrFrame(int frameIndex, byte[] data)
        {
            if (frameIndex >= tdrFramesExpected)
            {
                return;
            }
            Array.Copy(data, 0, tdrSamples, frameIndex * Const.TdrBytePerFrame, Math.Min(Const.TdrBytePerFrame, data.Length));

            bool lastFrame = frameIndex == tdrFramesExpected - 1;
            if (!lastFrame && (frameIndex % Const.TdrFramesPerBlock) != Const.TdrFramesPerBlock - 1)
            {
                return;
            }
            IOBoard.TDRBlock tdrBlock = new IOBoard.TDRBlock();
            tdrBlock.BlockAddress = (frameIndex / Const.TdrFramesPerBlock) * Const.TdrBufferBlockSize;
            tdrBlock.Length = (frameIndex + 1) * Const.TdrBytePerFrame - tdrBlock.BlockAddress;
            tdrBlock.LastBlock = lastFrame;
            Array.Copy(tdrSamples, tdrBlock.BlockAddress, tdrBlock.Buffer, 0, tdrBlock.Length);

            TDRTraceEventArgs ttea = new TDRTraceEventArgs();
            ttea.TDRTrace = tdrBlock;
            EventHandler<TDRTraceEventArgs> handler = receivedTdrTrace;
            if (handler != null)
            {
                handler(this, ttea);
            }
        }

        #endregion

        #region multishot transfer

        /// <summary>
        /// The multishot start frame carries the number of traces in bytes 0-1 and the samples
        /// per trace in bytes 2-3 (big-endian). The sample frames that follow are collected into
        /// blocks of Const.TdrBufferBlockSize bytes; samples per trace is a multiple of that.
        /// </summary>
        private void startMultishotTransfer(byte[] data)
        {
            int numberOfTraces = (data[0] << 8) | data[1];
            int samplesPerTrace = (data[2] << 8) | data[3];
            MultishotTraceInfo info = new MultishotTraceInfo(numberOfTraces, samplesPerTrace);

            msBlockBuilder = new MultishotBlockBuilder(Const.TdrBufferBlockSize);
            MultishotBlockArgsBuilder msBlockArgsBuilder = new MultishotBlockArgsBuilder(samplesPerTrace, msBlockBuilder);
            msBlockArgsBuilder.BlockArgsAvailable += handle_BlockArgsAvailable;

            EventHandler<MultishotTraceInfoEventArgs> handler = MultishotRxStart;
            if (handler != null)
            {
                handler(this, new MultishotTraceInfoEventArgs(info));
            }
        }

        private void handle_BlockArgsAvailable(object sender, EventArgs ea)
        {
            MultishotBlockArgsBuilder argsBuilder = (MultishotBlockArgsBuilder)sender;
            EventHandler<MultishotBlockEventArgs> handler = MultishotBlockReceived;
            if (handler != null)
            {
                handler(this, argsBuilder.GetResult());
            }
        }

        #endregion
    }
}
