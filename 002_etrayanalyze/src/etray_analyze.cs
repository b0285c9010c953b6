/*
 * Declares two plain value structs grouping byte settings and an integer buffer.
 */
using System;

namespace etray_analyze{
    public struct ICERetryValues {
        public byte gain;
        public byte pulsewidth;
    }

    public struct Trace { 
        public Int32 gain;
        /// <summary>
        /// Copying a Trace copies only this array reference, so copies share elements.
        /// </summary>
        public Int32[] buf;
    }
}
