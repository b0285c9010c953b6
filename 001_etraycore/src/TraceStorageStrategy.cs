using System;

namespace etray_core
{
    /// <summary>
    /// Limits how many traces are kept, depending on where they are stored: the SD card holds
    /// many more than the unit's own flash disk.
    /// </summary>
    public class TraceStorageStrategy
    {
        public static readonly int MAX_TRACES_INTERNAL_STORAGE = 100;
        public static readonly int MAX_TRACES_SD_CARD = 1000;

        /// <summary>
        /// The folder name the SD card trace paths have in common, on the unit and on a PC.
        /// </summary>
        protected const string SD_CARD_FOLDER = "SDCard";

        protected string _tracePath;

        public TraceStorageStrategy(string tracePath)
        {
            _tracePath = tracePath;
        }

        /// <summary>
        /// A path on the SD card gets the larger limit, any other path (or none) the limit of the
        /// internal storage.
        /// </summary>
        public int getMaxTraces()
        {
            if (isOnSDCard())
            {
                return MAX_TRACES_SD_CARD;
            }
            return MAX_TRACES_INTERNAL_STORAGE;
        }

        protected bool isOnSDCard()
        {
            if (string.IsNullOrEmpty(_tracePath))
            {
                return false;
            }
            string[] folders = _tracePath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string folder in folders)
            {
                if (string.Equals(folder, SD_CARD_FOLDER, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
