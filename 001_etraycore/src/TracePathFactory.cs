namespace etray_core
{
    public static class TracePathFactory
    {
        /// <summary>
        /// The unit itself keeps its traces on its flash disk and SD card; on a PC both folders
        /// sit below the working directory.
        /// </summary>
        public static TracePathDirectory createTracePathDirectory(bool isWinCE)
        {
            if (isWinCE)
            {
                return new PicoCOMTracePathDirectory();
            }
            return new PCTracePathDirectory();
        }
    }
}
