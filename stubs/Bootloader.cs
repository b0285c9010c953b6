// Stands in for the CAN bootloader of the tray's controller: device firmware beside the tray
// firmware, not part of this project and not rebuilt here. It answers what the program's
// firmware update (HardwareController: ConnectToBootloader, Program, Verify) sends on the CAN
// ids below 16, which the tray firmware leaves to the boot loader. The tray resets into it when
// it gets the hard reset (CM_Boot, BT_HARD_RESET) after it reported the bootloader enabled
// (STATE_EN_BOOTLOADER, set by CM_Boot BT_ENABLE_BOOTLOADER); START_APPLI leaves it for the tray
// firmware. The programmed bytes are kept in a memory addressed by the 64K bank and the 16-bit
// address (unwritten bytes read as erased flash, 0xFF) and read back from it; the memory byte of
// the frames is not looked at, as the program only programs the flash.
using System;
using System.Collections.Generic;

namespace FS.NetDCU.CanPort
{
    /// <summary>
    /// The tray's CAN bootloader: select node, program a window, read back, switch the 64K bank,
    /// start the application.
    /// </summary>
    internal class Bootloader
    {
        // the bootloader's frames (Const.CAN_CMD CAN_ID_*): requests and replies use the same id
        private const uint SELECT_NODE = 0;
        private const uint PROG_START = 1;
        private const uint PROG_DATA = 2;
        private const uint DISPLAY_DATA = 3;
        private const uint START_APPLI = 4;
        private const uint SELECT_MEM_PAGE = 6;

        // the tray firmware's boot command, its hard reset, its state report and the enable flag
        private const uint CM_BOOT = 144;
        private const byte BT_HARD_RESET = 1;
        private const uint SI_STATE = 259;
        private const int STATE_EN_BOOTLOADER = 8192;

        /// <summary>
        /// Select-node reply: the bootloader's version (the program takes 4 and up) and the node
        /// open (1).
        /// </summary>
        private const byte VERSION = 4;
        private const byte NODE_OPEN = 1;

        /// <summary>
        /// Program-data replies: more data wanted, or the window is full.
        /// </summary>
        private const byte DATA_NEXT = 0x02;
        private const byte DATA_DONE = 0x00;

        private const byte OK = 0x00;
        private const int FRAME_BYTES = 8;

        // address to byte of what was programmed; the bank is bits 16 and up
        private readonly Dictionary<uint, byte> memory = new Dictionary<uint, byte>();
        private uint bank;
        private uint address;
        private uint windowEnd;
        private bool enableReported;

        /// <summary>
        /// True while the tray runs its bootloader instead of its firmware.
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Reads the tray firmware's state reports for the bootloader-enable flag.
        /// </summary>
        public void watchTray(CanMsg frame)
        {
            if (frame.id == SI_STATE)
            {
                int flags = (frame.msg[5] << 16) | (frame.msg[4] << 8) | frame.msg[3];
                enableReported = (flags & STATE_EN_BOOTLOADER) != 0;
            }
        }

        /// <summary>
        /// True when the frame is the hard reset and the tray reported the bootloader enabled:
        /// the tray then resets into its bootloader, which is now running.
        /// </summary>
        public bool startsOnReset(CanMsg frame)
        {
            if (frame.id == CM_BOOT && frame.msg.Length > 1 && frame.msg[1] == BT_HARD_RESET && enableReported)
            {
                Running = true;
                enableReported = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Carries out a frame sent to the running bootloader and returns its replies. Frames for
        /// the tray firmware are not heard. START_APPLI ends Running; the caller then starts the
        /// tray firmware.
        /// </summary>
        public List<CanMsg> answer(CanMsg frame)
        {
            List<CanMsg> replies = new List<CanMsg>();
            byte[] d = frame.msg;
            switch (frame.id)
            {
                case SELECT_NODE:
                    replies.Add(reply(SELECT_NODE, VERSION, NODE_OPEN));
                    break;
                case PROG_START:
                    address = bank | word(d, 1);
                    windowEnd = bank | word(d, 3);
                    replies.Add(reply(PROG_START));
                    break;
                case PROG_DATA:
                    foreach (byte b in d)
                    {
                        if (address <= windowEnd)
                        {
                            memory[address++] = b;
                        }
                    }
                    replies.Add(reply(PROG_DATA, address > windowEnd ? DATA_DONE : DATA_NEXT));
                    break;
                case DISPLAY_DATA:
                    uint end = bank | word(d, 3);
                    for (uint start = bank | word(d, 1); start <= end; start += FRAME_BYTES)
                    {
                        byte[] data = new byte[Math.Min(FRAME_BYTES, end - start + 1)];
                        for (uint i = 0; i < data.Length; i++)
                        {
                            byte b;
                            data[i] = memory.TryGetValue(start + i, out b) ? b : (byte)0xFF;
                        }
                        replies.Add(reply(DISPLAY_DATA, data));
                    }
                    break;
                case SELECT_MEM_PAGE:
                    bank = (uint)d[2] << 16;
                    replies.Add(reply(SELECT_MEM_PAGE, OK, d[2]));
                    break;
                case START_APPLI:
                    Running = false;
                    break;
            }
            return replies;
        }

        /// <summary>
        /// The 16-bit address at data[index] (high byte first).
        /// </summary>
        private static uint word(byte[] data, int index)
        {
            return (uint)((data[index] << 8) | data[index + 1]);
        }

        private static CanMsg reply(uint id, params byte[] data)
        {
            CanMsg frame = new CanMsg();
            frame.id = id;
            frame.msg = data;
            return frame;
        }
    }
}
