using System;
using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Capture adapter of the single-shot boards. A capture takes up to one TDR buffer of samples,
    /// every StepWidth-th sample from StartFrom on, and the board sends them back in blocks. The
    /// samples go into one trace at their place in the range (StartFrom + i * StepWidth), so
    /// several captures at different starts can fill one long trace; ResetBuffer starts a fresh
    /// trace. When the last block is in, the trace is published with a TDR synchronised buffer
    /// signal.
    /// </summary>
    public class LegacyCaptureAdapter : AbstractCaptureAdapter
    {
        /// <summary>
        /// The trace being filled by the current capture; null before the first capture.
        /// </summary>
        protected TraceData _captureTrace;
        protected int _captureStart;
        protected int _captureStep = 1;
        protected readonly object _captureLock = new object();

        public LegacyCaptureAdapter(ITDRTransceiver tdrTransceiver) : base(tdrTransceiver)
        {
            subscribeToTDRTransceiver();
        }

        public override void subscribeToTDRTransceiver()
        {
            _tdrTransceiver.receivedTdrTrace += handle_receivedTdrTrace;
        }

        public override void unsubscribeFromTDRTransceiver()
        {
            _tdrTransceiver.receivedTdrTrace -= handle_receivedTdrTrace;
        }

        /// <summary>
        /// A force option in the capture config first aborts whatever the board is capturing, so
        /// the new capture starts at once.
        /// </summary>
        public override void capture(CaptureParameters captureParams)
        {
            TDRFlagBuilder flagBuilder = new TDRFlagBuilder(handle_forceCapture);
            captureParams.CaptureConfig.acceptCaptureOptionVisitor(flagBuilder);

            int step = Math.Max(1, (int)captureParams.StepWidth);
            int start = Math.Max(0, captureParams.StartFrom);
            int rangeSamples = captureParams.Range.SamplesPerTrace;
            // One capture transfers at most one TDR buffer: 2000 samples at step 1, or 8000
            // samples of range at step 4.
            int samplesToCapture = Math.Min((rangeSamples + step - 1) / step, Const.TdrBufferSize);
            int frames = Math.Max(1, (samplesToCapture + Const.TdrBytePerFrame - 1) / Const.TdrBytePerFrame);

            lock (_captureLock)
            {
                // At least one TDR buffer: the TDR board calibration reads 200 samples of a 150-sample view.
                prepareCaptureTrace(Math.Max(start + rangeSamples, Const.TdrBufferSize), captureParams.ResetBuffer);
                _captureStart = start;
                _captureStep = step;
                _captureTrace.StartFilled = start;
                _captureTrace.StepWidth = (byte)step;
                _captureTrace.Count = 0;
                _captureTrace.Filled = false;
                _captureTrace.GainIndex = captureParams.Gain.Index;
                _captureTrace.PulseWidthIndex = captureParams.Pulsewidth.Index;
            }

            // The payload has the layout the board echoes in its TDR start signal (see Util.tdr).
            _tdrTransceiver.sendMessage(new CanMessage(Const.CAN_CMD.CM_Capture,
                Util.tdr(captureParams.Gain.Code, captureParams.Pulsewidth.Code, step, start,
                         captureParams.Delaytime, frames, flagBuilder.TDRFlags)));
        }

        /// <summary>
        /// Keeps the current trace, grown to size if needed, unless a reset is asked for or there
        /// is none yet.
        /// </summary>
        protected void prepareCaptureTrace(int size, bool resetBuffer)
        {
            if (resetBuffer || _captureTrace == null)
            {
                _captureTrace = new TraceData(size);
                return;
            }
            if (_captureTrace.TraceBuffer.Length < size)
            {
                TraceData grown = new TraceData(size);
                Array.Copy(_captureTrace.TraceBuffer, grown.TraceBuffer, _captureTrace.TraceBuffer.Length);
                _captureTrace = grown;
            }
        }

        protected void handle_forceCapture(object sender, EventArgs ea)
        {
            _tdrTransceiver.sendMessage(new CanMessage(Const.CAN_CMD.CM_CaptureAbort, new byte[8] { 0, 0x01, 0, 0, 0, 0, 0, 0 }));
        }

        /// <summary>
        /// Blocks that come without a capture having been asked for are dropped.
        /// </summary>
        protected void handle_receivedTdrTrace(object sender, TDRTraceEventArgs ttea)
        {
            IOBoard.TDRBlock block = ttea.TDRTrace;
            if (block == null)
            {
                return;
            }

            TraceData completed = null;
            lock (_captureLock)
            {
                if (_captureTrace == null)
                {
                    return;
                }
                for (int i = 0; i < block.Length; i++)
                {
                    // The block address counts samples of this capture; Count is the number of
                    // samples held from StartFilled on.
                    int sampleIndex = block.BlockAddress + i;
                    int position = _captureStart + sampleIndex * _captureStep;
                    if (position < 0 || position >= _captureTrace.TraceBuffer.Length)
                    {
                        continue;
                    }
                    _captureTrace.TraceBuffer[position] = block.Buffer[i];
                    if (sampleIndex + 1 > _captureTrace.Count)
                    {
                        _captureTrace.Count = sampleIndex + 1;
                    }
                }
                if (block.LastBlock)
                {
                    _captureTrace.Filled = true;
                    completed = _captureTrace.clone();
                }
            }

            if (completed != null)
            {
                _traceDataList = new List<TraceData> { completed };
                _signal = new IOBoard.TDRSyncronizedBuffer();
                OnTraceDataUpdated();
            }
        }

        /// <summary>
        /// Byte 1 set to 0x01 asks for TDR power to stay on after the abort.
        /// </summary>
        public override void captureStop(bool keepTDRPowerOn)
        {
            byte[] databytes = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            if (keepTDRPowerOn)
            {
                databytes[1] = 0x01;
            }
            _tdrTransceiver.sendMessage(new CanMessage(Const.CAN_CMD.CM_CaptureAbort, databytes));
        }
    }
}
