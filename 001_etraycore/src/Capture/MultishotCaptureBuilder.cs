/*
 * Packs gain, pulse width, range index and multishot flags into one multishot-capture CAN message,
 * which is built in the constructor and exposed read-only.
 */
using System;

namespace etray_core.Capture
{
    public class MultishotCaptureBuilder
    {
        public MultishotCaptureBuilder(AbstractGain abstractGain, AbstractPulsewidth abstractPulsewidth,
            RangeIndexAdapter rangeIndexAdapter, MultishotFlagBuilder msFlagBuilder)
        {
            _CANMessage = new CanMessage(Const.CAN_CMD.CM_MSCapture);
            _CANMessage.Data[1] = abstractGain.Code;

            // code is shifed left by 4 bits
            _CANMessage.Data[2] = (byte)((abstractPulsewidth.Code & 0xF) << 4);
            // range index in lower nibble
            _CANMessage.Data[2] |= (byte)((rangeIndexAdapter.Index) & 0xF);

            // At this point Data[2] holds pulse width in the high nibble and range in the low
            // nibble, e.g. pulse code 0x3 with range 5 gives 0x35; higher bits of either are
            // dropped.
            _CANMessage.Data[3] = msFlagBuilder.Flags;
        }

        protected CanMessage _CANMessage;
        public CanMessage CaptureMsg
        {
            get { return _CANMessage; }
        }
    }
}
