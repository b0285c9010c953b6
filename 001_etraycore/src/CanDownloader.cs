using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace etray_core
{
    /// <summary>
    /// Loads a firmware image (Intel HEX file) for the CAN bootloader of the control board and
    /// cuts it into pages of PAGE_SIZE bytes. HardwareController programs and verifies the pages
    /// one after the other; page n starts at PageAddr(n). Every page from 0 up to the last one in
    /// the image is present: bytes the file does not set stay 0xFF (erased flash).
    /// </summary>
    public class CanDownloader
    {
        /// <summary>
        /// Result of loading the image. Only PROGRAM allows a download.
        /// </summary>
        public enum StatusCodes
        {
            PROGRAM,
            FILE_NOT_FOUND,
            INVALID_FILE
        }

        /// <summary>
        /// Bytes per bootloader page (one PROG_PAGE window).
        /// </summary>
        public const uint PAGE_SIZE = 0x100;

        private const byte RECORD_DATA = 0x00;
        private const byte RECORD_END_OF_FILE = 0x01;
        private const byte RECORD_EXTENDED_SEGMENT_ADDRESS = 0x02;
        private const byte RECORD_EXTENDED_LINEAR_ADDRESS = 0x04;

        /// <summary>
        /// Page base address to the PAGE_SIZE bytes of that page.
        /// </summary>
        public Dictionary<uint, byte[]> pageBaseAddressToDataHash;

        /// <summary>
        /// The link the image is downloaded over.
        /// </summary>
        private readonly Func<CanMessage, int> transmitter;

        private StatusCodes status;

        public CanDownloader(Func<CanMessage, int> transmitter, string filename)
        {
            this.transmitter = transmitter;
            this.pageBaseAddressToDataHash = new Dictionary<uint, byte[]>();
            if (!File.Exists(filename))
            {
                TraceMonitor.Write("CanDownloader: firmware file not found: " + filename);
                status = StatusCodes.FILE_NOT_FOUND;
                return;
            }
            try
            {
                status = loadHexFile(filename) ? StatusCodes.PROGRAM : StatusCodes.INVALID_FILE;
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                status = StatusCodes.INVALID_FILE;
            }
            if (status != StatusCodes.PROGRAM)
            {
                pageBaseAddressToDataHash.Clear();
            }
        }

        public StatusCodes Status
        {
            get { return status; }
        }

        /// <summary>
        /// Base address of page number page.
        /// </summary>
        public uint PageAddr(uint page)
        {
            return page * PAGE_SIZE;
        }

        /// <summary>
        /// Reads the records into pages. Returns false for a malformed record, a wrong checksum, a
        /// missing end record or an image without data.
        /// </summary>
        private bool loadHexFile(string filename)
        {
            uint addressBase = 0;
            bool endOfFile = false;
            bool hasData = false;
            uint highestPage = 0;

            foreach (string rawLine in File.ReadAllLines(filename))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (endOfFile || line[0] != ':' || (line.Length - 1) % 2 != 0)
                {
                    return false;
                }
                byte[] record = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < record.Length; i++)
                {
                    if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out record[i]))
                    {
                        return false;
                    }
                }
                // length, address (2), type, data, checksum
                if (record.Length < 5 || record.Length != record[0] + 5)
                {
                    return false;
                }
                byte sum = 0;
                foreach (byte b in record)
                {
                    sum += b;
                }
                if (sum != 0)
                {
                    return false;
                }

                int length = record[0];
                uint offset = (uint)((record[1] << 8) | record[2]);
                switch (record[3])
                {
                    case RECORD_DATA:
                        for (int i = 0; i < length; i++)
                        {
                            uint address = addressBase + offset + (uint)i;
                            uint pageBase = address - address % PAGE_SIZE;
                            getPage(pageBase)[address - pageBase] = record[4 + i];
                            highestPage = Math.Max(highestPage, pageBase / PAGE_SIZE);
                        }
                        hasData |= length > 0;
                        break;
                    case RECORD_END_OF_FILE:
                        endOfFile = true;
                        break;
                    case RECORD_EXTENDED_SEGMENT_ADDRESS:
                        addressBase = (uint)((record[4] << 8) | record[5]) << 4;
                        break;
                    case RECORD_EXTENDED_LINEAR_ADDRESS:
                        addressBase = (uint)((record[4] << 8) | record[5]) << 16;
                        break;
                    // start address records do not concern the flash contents
                }
            }
            if (!endOfFile || !hasData)
            {
                return false;
            }
            for (uint page = 0; page <= highestPage; page++)
            {
                getPage(PageAddr(page));
            }
            return true;
        }

        /// <summary>
        /// The page at pageBase, created erased (0xFF) on first use.
        /// </summary>
        private byte[] getPage(uint pageBase)
        {
            byte[] page;
            if (!pageBaseAddressToDataHash.TryGetValue(pageBase, out page))
            {
                page = new byte[PAGE_SIZE];
                for (int i = 0; i < page.Length; i++)
                {
                    page[i] = 0xFF;
                }
                pageBaseAddressToDataHash.Add(pageBase, page);
            }
            return page;
        }
    }
}
