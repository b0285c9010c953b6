/*
 * Bundles the settings for one capture (step width, start position, range, gain, pulse width,
 * delay time and capture config) into an object. The constructor fixes these values, and get-only
 * properties read them back.
 */
using System;

namespace etray_core
{
    public class CaptureParameters
    {
        private byte _stepWidth;
        private int _startFrom;
        private int _width;
        private byte _gainCode;
        private byte _pulsewidthCode;
        private byte _delaytime;
        private int _cFlags;
        private bool _resetBuffer;
        private AbstractRange _range;
        private AbstractGain _gain;
        private AbstractPulsewidth _pulsewidth;
        private etray_core.Capture.CaptureConfig _captureConfig;
        
        /// <summary>
        /// resetBuffer defaults to true, so callers that leave it out request a reset. There are no
        /// setters, so changing a parameter means building a new instance.
        /// </summary>
        public CaptureParameters(byte stepWidth,
            int startFrom,
            AbstractRange range,
            AbstractGain gain,
            AbstractPulsewidth pulsewidth,
            byte delaytime,
            etray_core.Capture.CaptureConfig captureConfig, bool resetBuffer = true)
        {
            _stepWidth = stepWidth;
            _startFrom = startFrom;
            _range = range;
            _gain = gain;
            _pulsewidth = pulsewidth;
            _delaytime = delaytime;
            _captureConfig = captureConfig;
            _resetBuffer = resetBuffer;
        }

        public AbstractRange Range             { get { return _range; } }
        public AbstractGain Gain               { get { return _gain; } }
        public AbstractPulsewidth Pulsewidth   { get { return _pulsewidth; } }
        public etray_core.Capture.CaptureConfig CaptureConfig { get { return _captureConfig; } }
        /// <summary>
        /// StepWidth and Delaytime return the raw byte values passed to the constructor, unchanged.
        /// </summary>
        public byte StepWidth { get { return _stepWidth; } }
        public int StartFrom { get { return _startFrom; } }
        public int Width { get { return _width; } }
        public byte GainCode { get { return _gainCode; } }
        public byte PulsewidthCode { get { return _pulsewidthCode; } }
        public byte Delaytime { get { return _delaytime; } }
        public int CFlags { get { return _cFlags; } }
        public bool ResetBuffer { get { return _resetBuffer; } }
    }
}
