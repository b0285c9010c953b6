using etray_core;

namespace etray_core
{
    /// <summary>
    /// Used to clamp an input value to the [-128,128] byte range.
    /// </summary>
    public class ByteClamp
    {
        /// <summary>
        /// The upper bound is 128, which is one more than a signed byte can hold.
        /// </summary>
        public int clampToByteRange(int inputValue)
        {
            int clampedValue = inputValue;
            if (inputValue > 128) // 128
                clampedValue = 128;
            else if (inputValue < -128) // -128
                clampedValue = -128;

            return clampedValue;
        }
    }

    public class ARMHVReleaseStrategy : IHVReleaseStrategy
    {
        protected BackendConnector _connector;

        public ARMHVReleaseStrategy(BackendConnector connector)
        {
            _connector = connector;
        }
        
        public void releaseHV()
        {
            // Release shoot used to be used in TDRs, but the edge tVal would sometimes stick in PPMU mode if
            // this command was not given after a breakdown test. Legacy etray code sends this command everytime 
            // a TDR occurs, and the behavior was not seen after implementing it.

            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_ReleaseShoot));
        }
    }

    #region Analyze

    /// <summary>
    /// This class handles traces, finds peaks and hills in the traces
    /// It is used to (hopefully) detect whether a machine is hocked up, find the fault position etc.
    /// </summary>
    internal class Analyze
    {
        private enum DIR
        {
            forward = 0,
            backward,
        }

        private enum HILL
        {
            up = 0,
            down,
        }

        public enum HockedUp : int
        {
            Unknown = 0,
            Ok,
            Open,
            Short
        }

        public enum FaultPosition : int
        {
            Unknown = 0,
            Ok,
            NoBreakdown,
            NoMatch,
            Offset,
        }

        /// <summary>
        /// This is used to store peaks in the trace
        /// It contains the peak position and height of the peak
        /// </summary>
        public struct peak_t
        {
            /// <summary>
            /// X values are sample indexes into buffer and Y values are the sample levels at them;
            /// h is the peak's height above its backward turning point.
            /// </summary>
            public int peakX;
            public int peakY;
            public int backwardReverseX;
            public int backwardReverseY;
            public int forwardReverseX;
            public int forwardReverseY;
            public int startX;
            public int startY;
            public int h;
        }

        public int[] buffer;
        public int[] faulttrace;
        public int[] step1;
        public System.Collections.ArrayList negativePeaks;
        public System.Collections.ArrayList positivePeaks;
        private int[] filtered;

        /// <summary>
        /// searches for the next "up" or "down" peak in the trace
        /// </summary>
        /// <param name="start">start position (start searching at this point)</param>
        /// <param name="dir">can be forward or backward, only used if "up" or "down" was not found</param>
        /// <param name="hill">search for peak going up or down</param>
        /// <param name="ex">position will be returned in this parameter</param>
        /// <returns>may be true or false</returns>
        private bool searchForNextReversePoint(int start, DIR dir, HILL hill, int tolerance, ref int ex)
        {
            int max, index;
            int max_x;
            int i;

            // max_x holds the starting level, not an index, and serves as the reference the peak
            // must move away from.
            max = buffer[start];
            max_x = max;
            index = 0;

            // and now search for peaks the trace buffer upwards or downwards
            if (dir == DIR.forward)
            {
                for (i = start; i < buffer.Length; i++)
                {
                    if (hill == HILL.up)
                    {
                        if (buffer[i] > max)
                        {
                            max = buffer[i];
                            ex = i;
                            index = 0;
                        }
                        // Stops once the trace drops more than tolerance below the start, or once
                        // a new extreme beyond tolerance is followed by a fall back or more than
                        // tolerance samples without a new one.
                        if ((buffer[i] + tolerance < max_x)
                         || (((buffer[i] + tolerance < max) || (index > tolerance)) && (max > max_x + tolerance)))
                        {
                            return true;
                        }
                        index++;
                    }
                    else
                    {
                        if (buffer[i] < max)
                        {
                            max = buffer[i];
                            ex = i;
                            index = 0;
                        }
                        if ((buffer[i] > max + tolerance)
                         || (((buffer[i] > max + tolerance) || (index > tolerance)) && (max < max_x - tolerance)))
                        {
                            return true;
                        }
                        index++;
                    }
                }
            }
            else
            {
                // The backward scan stops before index 0, so sample 0 is never examined.
                for (i = start; i > 0; i--)
                {
                    if (hill == HILL.up)
                    {
                        if (buffer[i] > max)
                        {
                            max = buffer[i];
                            ex = i;
                            index = 0;
                        }
                        if ((buffer[i] + tolerance < max_x)
                         || (((buffer[i] + tolerance < max) || (index > tolerance)) && (max > max_x + tolerance)))
                        {
                            return true;
                        }
                        index++;
                    }
                    else
                    {
                        if (buffer[i] < max)
                        {
                            max = buffer[i];
                            ex = i;
                            index = 0;
                        }
                        if ((buffer[i] > max + tolerance)
                         || (((buffer[i] > max + tolerance) || (index > tolerance)) && (max < max_x - tolerance)))
                        {
                            return true;
                        }
                        index++;
                    }
                }
            }
            // On false ex keeps whatever the caller passed in, which is why callers preset it.
            return false;
        }


        /// <summary>
        /// search negative peaks in the trace (hill up)
        /// </summary>
        /// <param name="sensitivity">how sensitive to search for things in the trace</param>
        /// <param name="negativePeaks">arraylist to store found peaks in</param>
        private void searchNegativePeaks(int sensitivity, ref System.Collections.ArrayList negativePeaks)
        {
            int maxn_x = 0;			//points at the current biggest value
            int n = 0;			//number of samples in the current hill without touching maxn again
            for (int i = 0; i < buffer.Length; i++)
            {
                // Tracks the lowest value so far as the candidate bottom of a dip.
                if (buffer[i] < buffer[maxn_x])	//new smaller value? 
                {									//then it becomes the new reference
                    maxn_x = i;
                    n = 0;
                }
                else if ((buffer[i] > buffer[maxn_x] + sensitivity)	//too small change?
                      || (n > sensitivity))	//or too long without a bigger value?
                {									//the last biggest value is the peak
                    peak_t p = new peak_t();

                    p.peakX = maxn_x;
                    p.peakY = buffer[maxn_x];
                    int n1 = buffer.Length - 1;
                    int n2 = 0;
                    searchForNextReversePoint(maxn_x, DIR.backward, HILL.up, sensitivity, ref n1);
                    searchForNextReversePoint(maxn_x, DIR.forward, HILL.up, sensitivity, ref n2);
                    p.backwardReverseX = n1;
                    p.backwardReverseY = buffer[n1];
                    p.forwardReverseX = n2;
                    p.forwardReverseY = buffer[n2];
                    p.h = p.backwardReverseY - p.peakY;
                    // startX is left at 0 unless a turning point is found, so startY then reads
                    // sample 0.
                    searchForNextReversePoint(p.backwardReverseX, DIR.backward, HILL.down, sensitivity, ref p.startX);
                    p.startY = buffer[p.startX];
                    // Only dips deeper than sensitivity and below zero are kept.
                    if (p.h > sensitivity && p.peakY < 0)
                    {
                        negativePeaks.Add(p);
                    }
                    int maxn_x2 = i;
                    // Skips past the dip's recovery until the trace turns down by more than 3, so
                    // the same dip is not reported twice.
                    for (; i < buffer.Length; i++)	//start new reference on the next bigger value
                    {
                        if (buffer[i] > buffer[maxn_x2])
                        {
                            maxn_x2 = i;
                        }
                        else if ((buffer[i] + 3) < buffer[maxn_x2])
                        {
                            maxn_x = i;
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// search normal peaks in the trace (hill down)
        /// </summary>
        /// <param name="sensitivity">how sensitive to search for things in the trace</param>
        /// <param name="positivePeaks">arraylist to store found peaks in</param>
        private void searchPositivePeaks(int sensitivity, ref System.Collections.ArrayList positivePeaks)
        {
            int max_x = 0;						//points at the current biggest value
            int n = 0;			//number of samples in the current hill without touching max again
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] > buffer[max_x])	//new bigger value? 
                {								//then it becomes the new reference
                    max_x = i;
                    n = 0;
                }
                else if ((buffer[i] + sensitivity < buffer[max_x])		//too small change?
                      || (n > sensitivity))		//or too long without a bigger value?
                {								//the last biggest value is the peak
                    peak_t p = new peak_t();

                    p.peakX = max_x;
                    p.peakY = buffer[max_x];
                    int n1 = buffer.Length - 1;
                    int n2 = 0;
                    searchForNextReversePoint(max_x, DIR.backward, HILL.down, sensitivity, ref n1);
                    searchForNextReversePoint(max_x, DIR.forward, HILL.down, sensitivity, ref n2);
                    p.backwardReverseX = n1;
                    p.backwardReverseY = buffer[n1];
                    p.forwardReverseX = n2;
                    p.forwardReverseY = buffer[n2];
                    // Height is measured from the backward turning point, not the forward one.
                    p.h = p.peakY - p.backwardReverseY;
                    searchForNextReversePoint(p.backwardReverseX, DIR.backward, HILL.up, sensitivity, ref p.startX);
                    p.startY = buffer[p.startX];
                    // Only peaks taller than sensitivity and above zero are kept.
                    if (p.h > sensitivity && p.peakY > 0)
                    {
                        positivePeaks.Add(p);
                    }
                    int max_x2 = i;
                    // Mirror of the negative search: waits for the fall to end and the trace to
                    // rise by more than 3.
                    for (; i < buffer.Length; i++)		//start new reference on the next bigger value
                    {
                        if (buffer[i] < buffer[max_x2])
                        {
                            max_x2 = i;
                        }
                        else if (buffer[i] > (buffer[max_x2] + 3))
                        {
                            max_x = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// this function tries to determine if pixelview cables are hooked up
        /// the detection is primitive because it expects a fault and the caller has to check which values 
        /// need to be in neg or pos
        /// Attention: do not use small traces with many samples here - neg and pos may be wrong !
        /// </summary>
        /// <param name="neg"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public HockedUp CheckForCable(out int neg, out int pos)
        {
            neg = 0;
            pos = 0;
            int negativeCount = 0;
            int positiveCount = 0;
            int n = 0;

            //
            // safety checks
            //
            if (buffer == null)
                return HockedUp.Unknown;

            //===============================================
            // first search peaks which have been found before
            //===============================================
            if ((negativePeaks != null) && (negativePeaks.Count > 0))
            {
                foreach (peak_t p in negativePeaks)
                {
                    //
                    // depending on the position in the graph
                    // peaks have to be significant in a way
                    // that we can sort out noise and make distinct statements about the
                    // cables hock-up
                    //
                    if (p.peakX < 200)
                    {
                        if (p.h > 3)
                        {
                            negativeCount++;
                            n = p.peakX;
                        }
                    }
                    else
                    {
                        // Beyond 200 samples a peak must be taller than 15, reach past 40 from
                        // zero, and span under 100 samples.
                        if ((p.h > 15)
                         && (p.peakY < -40)
                         && ((p.forwardReverseX - p.backwardReverseX) < 100))
                        {
                            neg++;
                        }
                    }
                }
            }
            if ((positivePeaks != null) && (positivePeaks.Count > 0))
            {
                foreach (peak_t p in positivePeaks)
                {
                    if (p.peakX < 200)
                    {
                        if (p.h > 3)
                        {
                            positiveCount++;
                        }
                    }
                    else
                    {
                        if ((p.peakY > 40) && (p.h > 15) && ((p.forwardReverseX - p.backwardReverseX) < 100))
                        {
                            pos++;
                        }
                    }
                }
            }
            if ((pos > 0) || (neg > 0))
            {
                return HockedUp.Ok;
            }

            //======================================================================
            // no significant peaks found - without a leading negative peak the
            // cable is considered open, otherwise follow the trace from that peak
            //======================================================================
            if (negativeCount == 0)
            {
                return HockedUp.Open;
            }
            // Follow the trace from the last early dip until it climbs above -5.
            for (; n < buffer.Length; n++)
            {
                if (buffer[n] > -5)
                    break;
            }
            // A recovery taking more than 100 samples is judged open, a quicker one a short.
            if (n > 100)
            {
                return HockedUp.Open;
            }
            else
            {
                return HockedUp.Short;
            }
        }

        /// <summary>
        /// Must be called after buffer is set and before CheckForCable, which reads the peak lists.
        /// </summary>
        public void prepare()
        {
            if (buffer == null)
                return;	//without any trace there is nothing to prepare

            filtered = new int[buffer.Length];
            for (int i = 0; i < buffer.Length; i++)
            {
                int n = 0;
                int i1 = i - 10;
                int i2 = i + 10;
                if (i1 < 0)
                    i1 = 0;
                if (i2 >= buffer.Length)
                    i2 = buffer.Length - 1;
                int n3 = 0;
                // The window stops before i2, so it covers up to 20 samples, fewer at the ends. A
                // one-sample buffer gives an empty window and divides by zero.
                for (int i3 = i1; i3 < i2; i3++)
                {
                    n += buffer[i3];
                    n3++;
                }
                // The moving average goes to filtered, but the peak searches below read the raw
                // buffer.
                filtered[i] = n / n3;
            }

            //
            // now try to find peaks
            // we are looking negative and positve peaks
            //
            positivePeaks = new System.Collections.ArrayList();
            negativePeaks = new System.Collections.ArrayList();
            // Sensitivity 3 matches the height-over-3 test in CheckForCable.
            searchNegativePeaks(3, ref negativePeaks);
            searchPositivePeaks(3, ref positivePeaks);
        }
    } // clos class Analyze
    #endregion
}
