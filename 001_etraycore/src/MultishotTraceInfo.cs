namespace etray_core
{
   /**
   * \brief MultishotTraceInfo
   *
   * This class holds the MultishotTraceInfo sent via MULTISHOT command
   *
   */
    public class MultishotTraceInfo
    {
        /// <summary>
        /// Both values are stored as given, with no range check.
        /// </summary>
        protected int _numberOfTraces;
        protected int _samplesPerTrace;

        /**
        * \brief MultishotTraceInfo C'ctor
        *   
        * C'ctor of MultishotTraceInfo class
        * 
        */
        public MultishotTraceInfo(int numberOfTraces, int samplesPerTrace)
        {
            _numberOfTraces = numberOfTraces;
            _samplesPerTrace = samplesPerTrace;
        }

        // accessors
        public int NumberOfTraces
        {
            get { return _numberOfTraces; }
        }

        public int SamplesPerTrace
        {
            get { return _samplesPerTrace; }
        }

    }
}
