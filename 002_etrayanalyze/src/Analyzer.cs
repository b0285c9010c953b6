/*
 * Analyses sampled integer traces to find peaks and classify them. It reports a CableEnd class,
 * Transformer positions, or, by subtracting a fault trace from the reference trace, a
 * FaultPosition. SetTrace must be called first, and SetFaultTrace before DetermineFaultPosition,
 * because the analyses read buffer and faulttrace directly. The peak searches call
 * searchForNextReversePoint to find where each flank turns, the removeSmall filters prune the
 * lists, and the public methods pair, rank or weigh the surviving peaks against a decaying
 * reference curve. auxtrace, the peak lists, sectAux, damping, endOfStartPulse and cableEndPeak
 * are fields, so each analysis overwrites what the previous one left, and DataRowsToDraw plots
 * whichever auxtrace is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


namespace etray_analyze
{
    /// <summary>
    /// Each public analysis writes its intermediate results into the fields below, so running two
    /// analyses on one instance in an interleaved way mixes their auxtrace and peak lists.
    /// </summary>
    public class Analyzer : IAnalyzer
    {
        /// <summary>
        /// Scan direction for searchForNextReversePoint: forward raises the index up to the last
        /// sample, backward lowers it and stops at index 1, so backward scans never examine index
        /// 0.
        /// </summary>
        enum DIR
        { 
            forward,
            backward
        }
        /// <summary>
        /// up follows the samples toward a local maximum, down toward a local minimum.
        /// </summary>
        enum HILL
        { 
            up,
            down
        }
        /// <summary>
        /// Used as a sample gap, a tolerance count, a default start index and a minimum peak
        /// height, depending on the caller.
        /// </summary>
        const int minDistance = 10;
        
        /// <summary>
        /// One extreme of a trace together with the points where its flanks turn, plus the area
        /// data that integralPeak fills in.
        /// </summary>
        public struct peak_t
        {      
          /// <summary>
          /// peakX/peakY are the index and value of the extreme itself.
          /// </summary>
          public int peakX;
          public int peakY;
          /// <summary>
          /// Turning point of the flank before the peak: for a dip the highest sample reached going
          /// backward, for a hump the lowest.
          /// </summary>
          public int backwardReverseX;
          public int backwardReverseY;
          /// <summary>
          /// Turning point of the flank after the peak, found the same way going forward.
          /// </summary>
          public int forwardReverseX;
          public int forwardReverseY;
          /// <summary>
          /// Set only by DetermineCableEndPosition, where it selects the baseline and crossing rule
          /// used in integralPeak.
          /// </summary>
          public bool positive;
          /// <summary>
          /// Sum of the absolute differences between the trace and the baseline over the
          /// integration window; it stays 0 when integralPeak is not run or returns before the
          /// loop.
          /// </summary>
          public double area;

          /// <summary>
          /// Next turning point before backwardReverseX, in the opposite sense to it.
          /// </summary>
          public int startX;
          public int startY;
          /// <summary>
          /// Height of the peak measured from backwardReverseY, positive for both dips and humps of
          /// the right sign.
          /// </summary>
          public int h;

          /// <summary>
          /// Set only to -1 on placeholder peaks before a real peak is assigned.
          /// </summary>
          public int index;
          /// <summary>
          /// Samples visited by integralPeak: the x index, the trace value, and the clipped
          /// baseline value at that index.
          /// </summary>
          public List<int> integralX;
          public List<int> integralY1;
          public List<int> integralY2;
        };
        
        /// <summary>
        /// Reference trace; almost every analysis reads it, and SetTrace stores the caller's array
        /// itself.
        /// </summary>
        public int[] buffer;
        /// <summary>
        /// Trace compared against buffer in DetermineFaultPosition; only the first
        /// min(buffer.Length, faulttrace.Length) samples are used.
        /// </summary>
        public int[] faulttrace;
        /// <summary>
        /// Derived trace, rebuilt by DetermineFaultPosition as buffer minus faulttrace and by the
        /// SearchTransformer and DetermineCableEndPositionOld methods from sh coefficients.
        /// </summary>
        public int[] auxtrace;
        /// <summary>
        /// Reference curve over indices 0..biggest peakX, raised so that a candidate must stand
        /// above it to replace the current cable-end peak.
        /// </summary>
        public int[] damping;
        /// <summary>
        /// Peak lists of buffer (without Aux) and of auxtrace (with Aux); each analysis replaces
        /// the lists it uses.
        /// </summary>
        public List<peak_t> negativePeaks;
        public List<peak_t> positivePeaks;
        public List<peak_t> negativePeaksAux;
        public List<peak_t> positivePeaksAux;
        /// <summary>
        /// Replaced on every call that builds auxtrace from buffer.
        /// </summary>
        public simple_haar sh;


        /// <summary>
        /// A buffer peak (org) paired with the last auxtrace peak (aux) that precedes it.
        /// </summary>
        struct SectAux
        {
            /// <summary>
            /// Position refined on auxtrace, starting from aux.backwardReverseX.
            /// </summary>
            public int x;
            /// <summary>
            /// Negated aux.peakY, so deeper aux dips rank higher.
            /// </summary>
            public int signalStrength;
            public peak_t org;
            public peak_t aux;
        };

        List<SectAux> sectAux;
        /// <summary>
        /// Set by the cable-end methods to the forward flank end of the first peak, or to 0 when no
        /// peak survives.
        /// </summary>
        private int endOfStartPulse;
        /// <summary>
        /// Written only by DetermineCableEndPositionOld: first index from endofTestLead after the
        /// trace has dipped below -5 and come back above 0.
        /// </summary>
        public int endOfTestLeadAndPositive;
        /// <summary>
        /// Peak index of the last Short or Open result; left unchanged when a call ends in NoCable.
        /// </summary>
        private int cableEndPeak;



        /// <summary>
        /// Stores the array reference; later changes to the caller's array are seen by the
        /// analyses.
        /// </summary>
        public void SetTrace(int[] trace)
        {
            buffer = trace;
        }

        /// <summary>
        /// Stores the reference used by DetermineFaultPosition.
        /// </summary>
        public void SetFaultTrace(int[] buf)
        {
            faulttrace = buf;
        }

        /// <summary>
        /// Returns the same array that SetTrace stored.
        /// </summary>
        public int[] getBuffer()
        {
            return buffer;
        }

        /// <summary>
        /// Rescales an 8-bit trace centred on 128 from orgGain to newGain and clamps it to the byte
        /// range.
        /// </summary>
        public byte[] recalculateTraceWithGain(byte[] trace, int orgGain, int newGain)
        {
            byte[] buf = new byte[trace.Length];


            // Each gain step scales by 1.175; orgGain 4 and newGain 2 give 1.175^2 ≈ 1.381, and
            // equal gains give 1.
            double factor = Math.Pow(1.175, orgGain - newGain);
            
            for (int i = 0, len = trace.Length; i < len; ++i)
            {
                // Example with factor 1.381: sample 200 becomes 72 * 1.381 ≈ 99.4.
                double y_ = (trace[i] - 128) * factor;
                // Clamping to ±127 keeps y_ + 128 within 1..255, so the byte cast cannot wrap;
                // sample 30 gives -135.3 and is clamped to -127.
                if( y_ < -127 )
                    y_ = -127;
                if (y_ > 127)
                    y_ = 127;
                // The cast truncates: 99.4 + 128 = 227.4 is stored as 227.
                buf[i] = (byte)(y_ + 128);
            }
            return buf;
        }

        /// <summary>
        /// Walks from start in direction dir, following the trace up (or down) to its extreme, and
        /// returns true once the trace has clearly turned; ex receives the index of the last new
        /// extreme. Returns false when the scan reaches the end of the buffer (index 1 going
        /// backward), leaving ex at the last extreme found or, if none beyond the start value was
        /// found, at the caller's value.
        /// </summary>
        bool searchForNextReversePoint(ref int[] buffer, int start, DIR dir, HILL hill, int toleranceX, int toleranceY, ref int ex)
        {
            // lv is the start level and max the extreme so far; for HILL.down max holds the
            // minimum.
            int max = buffer[start];
            int lv = max;

            // Counts samples since the last new extreme; it resets to 0 whenever the extreme
            // moves.
            int countTolerance = 0;

            if (dir == DIR.forward)
            {
                for (int i = start; i < buffer.Length; i++)
                {
                    if (hill == HILL.up)
                    {
                        if (buffer[i] > max || buffer[i] < -128)
                        {
                            max = buffer[i];
                            ex = i;
                            countTolerance = 0;
                        }
                        // Stops when the trace falls toleranceY below the start level, or when the
                        // extreme has risen more than toleranceY above the start and the trace has
                        // since fallen more than toleranceY below it or stayed flat past
                        // toleranceX samples. Example with both tolerances 3 from level 0: samples
                        // 0, 2, 5, 9, 8, 4 return true at 4 (4 + 3 < 9 and 9 > 3) with ex at the
                        // 9.
                        if ( (buffer[i] + toleranceY < lv) || ((buffer[i] + toleranceY < max || countTolerance > toleranceX) && max > lv + toleranceY))
                            return true;
                        countTolerance++;
                    }
                    else
                    {
                        if (buffer[i] < max || buffer[i] > 128)
                        {
                            max = buffer[i];
                            ex = i;
                            countTolerance = 0;
                        }
                        if ((buffer[i] - toleranceY > lv) || ((buffer[i] - toleranceY > max || countTolerance > toleranceX) && max < lv - toleranceY))
                            return true;
                        countTolerance++;
                    }
                }
            }
            else
            {
                // Same rules mirrored for a backward walk; the loop ends at index 1.
                for (int i = start; i > 0; i--)
                {
                    if (hill == HILL.up)
                    {
                        if (buffer[i] > max || buffer[i] < -128)
                        {
                            max = buffer[i];
                            ex = i;
                            countTolerance = 0;
                        }
                        if ((buffer[i] + toleranceY < lv) || ((buffer[i] + toleranceY < max || countTolerance > toleranceX) && max > lv + toleranceY))
                            return true;
                        countTolerance++;
                    }
                    else
                    {
                        if (buffer[i] < max || buffer[i] > 128)
                        {
                            max = buffer[i];
                            ex = i;
                            countTolerance = 0;
                        }
                        if ((buffer[i] - toleranceY > lv) || ((buffer[i] - toleranceY > max || countTolerance > toleranceX) && max < lv - toleranceY))
                            return true;
                        countTolerance++;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Scans buffer left to right for local minima, describes each with its flank turning
        /// points and appends it to negativePeaks if it is negative and deep enough. Peaks are
        /// added in increasing peakX order.
        /// </summary>
        void searchNegativePeaks(ref int[] buffer, int sensitivity, ref List<peak_t> negativePeaks)
        {
            // minPos tracks the lowest sample since the last recorded peak.
            int minPos = 0;
            int tolerance = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                // A new minimum moves minPos; otherwise a rise of more than sensitivity above it
                // triggers a peak. With sensitivity 3, samples -2, -10, -12, -8 trigger at -8
                // (above -12 + 3) and record the -12.
                if (buffer[i] < buffer[minPos])
                {
                    minPos = i;
                    tolerance = 0;
                }
                else if (buffer[i] > buffer[minPos] + sensitivity || tolerance > sensitivity)
                {
                    peak_t np = new peak_t();
                    np.peakX = minPos;
                    np.peakY = buffer[minPos];


                 


                                        // Defaults stay in place when no higher sample is found:
                                        // backwardReverseX then stays at the last index and
                                        // forwardReverseX at 0.
                                        int backwardReverseX = buffer.Length - 1;
                                        int forwardReverseX = 0;
                                        searchForNextReversePoint(ref buffer, minPos, DIR.backward, HILL.up, sensitivity, sensitivity, ref backwardReverseX);
                                        searchForNextReversePoint(ref buffer, minPos, DIR.forward, HILL.up, sensitivity, sensitivity, ref forwardReverseX);
                                        np.backwardReverseX = backwardReverseX;
                                        np.backwardReverseY = buffer[backwardReverseX];
                                        np.forwardReverseX = forwardReverseX;
                                        np.forwardReverseY = buffer[forwardReverseX];
                                        // Depth of the dip below its backward flank top.
                                        np.h = np.backwardReverseY - np.peakY;


                                        // From the backward flank top, walks further back down to
                                        // the preceding low; startX starts at 0 from the new
                                        // struct.
                                        searchForNextReversePoint(ref buffer, np.backwardReverseX, DIR.backward, HILL.down, sensitivity, sensitivity, ref np.startX);
                                        np.startY = buffer[np.startX];


                    // Only dips below zero that are deeper than sensitivity are kept, but the scan
                    // continues in all cases.
                    if(np.h > sensitivity && np.peakY < 0)
                    {
                        negativePeaks.Add(np);
                    }

                    // Skips the rising side after the peak until the trace drops more than 3 below
                    // its highest point there; that index becomes the next minPos, so each hump
                    // between dips is passed over once.
                    int potentialMaxPos = i;
                    for (; i < buffer.Length; i++)
                    {
                        if (buffer[i] > buffer[potentialMaxPos])
                        {
                            potentialMaxPos = i;
                        }
                        else if (buffer[i] + 3 < buffer[potentialMaxPos])
                        {
                            minPos = i;
                            break;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Mirror of searchNegativePeaks for local maxima: a drop of more than sensitivity below
        /// the running maximum triggers a peak, its flanks are found with HILL.down, and only humps
        /// above zero and higher than sensitivity are kept.
        /// </summary>
        void searchPositivePeaks(ref int[] buffer, int sensitivity, ref List<peak_t> positivePeaks)
        {
            int maxPos = 0;
            int tolerance = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] > buffer[maxPos])
                {
                    maxPos = i;
                    tolerance = 0;
                }
                else if (buffer[i] + sensitivity < buffer[maxPos] || tolerance > sensitivity)
                {
                    peak_t np = new peak_t();
                    np.peakX = maxPos;
                    np.peakY = buffer[maxPos];


                    int backwardReverseX = buffer.Length - 1;
                    int forwardReverseX = 0;
                    searchForNextReversePoint(ref buffer, maxPos, DIR.backward, HILL.down, sensitivity, sensitivity, ref backwardReverseX);
                    searchForNextReversePoint(ref buffer, maxPos, DIR.forward, HILL.down, sensitivity, sensitivity, ref forwardReverseX);
                    np.backwardReverseX = backwardReverseX;
                    np.backwardReverseY = buffer[backwardReverseX];
                    np.forwardReverseX = forwardReverseX;
                    np.forwardReverseY = buffer[forwardReverseX];

                    // Height of the hump above its backward flank bottom.
                    np.h = np.peakY - np.backwardReverseY;

                    // From the backward flank bottom, walks further back up to the preceding high.
                    searchForNextReversePoint(ref buffer, np.backwardReverseX, DIR.backward, HILL.up, sensitivity, sensitivity, ref np.startX);
                    np.startY = buffer[np.startX];


                    
                    // Humps at or below zero are dropped even if tall.
                    if (np.h > sensitivity && np.peakY > 0)
                    {
                        positivePeaks.Add(np);
                    }

                    // Skips the falling side until the trace rises more than 3 above its lowest
                    // point there, then restarts the maximum search at that index.
                    int potentialMinPos = i;
                    for (; i < buffer.Length; i++)
                    {
                        if (buffer[i] < buffer[potentialMinPos])
                        {
                            potentialMinPos = i;
                        }
                        else if (buffer[i] > buffer[potentialMinPos] + 3)
                        {
                            maxPos = i;
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same as searchPositivePeaks except that a hump is kept whenever it is taller than
        /// sensitivity, whatever the sign of peakY.
        /// </summary>
        void searchPositivePeaksNew(ref int[] buffer, int sensitivity, ref List<peak_t> positivePeaks)
        {
            int maxPos = 0;
            int tolerance = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] > buffer[maxPos])
                {
                    maxPos = i;
                    tolerance = 0;
                }
                else if (buffer[i] + sensitivity < buffer[maxPos] || tolerance > sensitivity)
                {
                    peak_t np = new peak_t();
                    np.peakX = maxPos;
                    np.peakY = buffer[maxPos];



                    int backwardReverseX = buffer.Length - 1;
                    int forwardReverseX = 0;
                    searchForNextReversePoint(ref buffer, maxPos, DIR.backward, HILL.down, sensitivity, sensitivity, ref backwardReverseX);
                    searchForNextReversePoint(ref buffer, maxPos, DIR.forward, HILL.down, sensitivity, sensitivity, ref forwardReverseX);
                    np.backwardReverseX = backwardReverseX;
                    np.backwardReverseY = buffer[backwardReverseX];
                    np.forwardReverseX = forwardReverseX;
                    np.forwardReverseY = buffer[forwardReverseX];

                    np.h = np.peakY - np.backwardReverseY;

                    searchForNextReversePoint(ref buffer, np.backwardReverseX, DIR.backward, HILL.up, sensitivity, sensitivity, ref np.startX);
                    np.startY = buffer[np.startX];



                    // No peakY > 0 condition here, unlike searchPositivePeaks.
                    if (np.h > sensitivity)
                    {
                        positivePeaks.Add(np);
                    }

                    int potentialMinPos = i;
                    for (; i < buffer.Length; i++)
                    {
                        if (buffer[i] < buffer[potentialMinPos])
                        {
                            potentialMinPos = i;
                        }
                        else if (buffer[i] > buffer[potentialMinPos] + 3)
                        {
                            maxPos = i;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Prepare()
        {
        }

        /// <summary>
        /// Walks backward from pos down the left flank of a peak and sets pos to the lowest sample
        /// seen when the flank ends; returns false and leaves pos unchanged if index 1 is reached
        /// first. If a stop rule fires before any sample lower than the start has been seen, pos
        /// becomes 0.
        /// </summary>
        bool searchDownBackwardForRootPoint(ref int[] buffer, ref int pos, bool stopOnZero)
        {
            int lv = buffer[pos];
            int max = lv;
            int countTolerance = 0;
            int staPos = 0;
            // Rise of 3 above the running minimum counts as turning back up.
            int sensitivityUp = 3;

            // Steepest rise per sample seen so far, measured toward pos.
            int upDirDif = 0;
            for (int i = pos; i > 0; i--)
            {
                // 255 on the first sample means no slope yet, so neither slope rule can fire
                // there.
                int upDir = 255;
                if (i < pos)
                {
                    // Positive when the trace climbs from i to i + 1, the direction toward the
                    // peak.
                    upDir = buffer[i + 1] - buffer[i];
                    if (upDir > upDirDif)
                        upDirDif = upDir;

                }

                // max holds the running minimum; staPos is its index and the result position.
                if (buffer[i] < max)
                {
                    max = buffer[i];
                    staPos = i;
                    countTolerance = 0;
                }

                // The flank has flattened to under half its steepest rise after a steep part.
                // Example from a peak of 100: samples 80, 55, 35, 30 give rises 20, 25, 20, 5; at
                // 30 the rise 5 < 25 / 2, so pos moves to that sample.
                if (upDirDif > minDistance && upDir < upDirDif / 2)
                {
                    pos = staPos;
                    return true;
                }

                // Weaker version for shallow flanks: a steepest rise over 5 suffices when the
                // minimum is already below 10.
                if (upDirDif > 5 && max < minDistance && upDir < upDirDif / 2)
                {
                    pos = staPos;
                    return true;
                }
    

                // Also stops if the trace climbs 3 above the start level, goes negative when
                // stopOnZero is set, or, once the minimum is more than 3 below the start, rises 3
                // above it or stays without a new minimum for more than 10 samples.
                if (buffer[i] - sensitivityUp > lv || (stopOnZero && buffer[i] < 0) || 
                    ((buffer[i] - sensitivityUp > max || countTolerance > minDistance) && max < lv - sensitivityUp))
                {
                    pos = staPos;
                    return true;
                }
                countTolerance++;
            }

            return false;
        }

        /// <summary>
        /// Runs the splice check from start 0, which DetermineFaultPosition treats as start 10, and
        /// reports whether it succeeded.
        /// </summary>
        public bool SignificantChange()
        {
            int pos;
            int range;
            SplicePosition res = DetermineSplicePosition(0, out pos, out range, true);
            return res == SplicePosition.Ok;
        }

        /// <summary>
        /// Maps FaultPosition to SplicePosition: Ok and ProbableFailureFound give Ok, NoBreakdown
        /// and NoMatch give NoMatch, anything else gives Unknown. The inner call always passes
        /// relaxed as false.
        /// </summary>
        public SplicePosition  DetermineSplicePosition(int start, out int pos, out int offset, bool relaxed)
        {
            FaultPosition res = DetermineFaultPosition(start, out pos, out offset, false);
            switch (res)
            {
                case FaultPosition.Ok:
                case FaultPosition.ProbableFailureFound:
                    return SplicePosition.Ok;
                case FaultPosition.NoBreakdown:
                    return SplicePosition.NoMatch;
                case FaultPosition.NoMatch:
                    return SplicePosition.NoMatch;
                default:
                    return SplicePosition.Unknown;
            }
        }
        /// <summary>
        /// Locates where faulttrace departs from buffer. It subtracts the traces, takes the first
        /// large positive hump of the difference after start, rejects cases where the fault trace
        /// saturates before it, walks down to the foot of the hump, and returns that index in pos
        /// with the most frequent difference value before it in offset. pos and offset are 0 on
        /// every early Unknown or NoBreakdown return.
        /// </summary>
        public FaultPosition DetermineFaultPosition(int start, out int pos, out int offset, bool relaxed)
        {
            pos=0;
            offset=0;
            // start 0 means the default of minDistance samples.
            if (start == 0)
                start = minDistance;

            if (buffer == null || faulttrace == null)
                return FaultPosition.Unknown;

            int length = buffer.Length;
            // Works over the shorter of the two traces.
            if(faulttrace.Length<length)
                length = faulttrace.Length;

            if(length<start)
                return FaultPosition.Unknown;

            // Positive where buffer lies above faulttrace.
            auxtrace = new int[length]; // Auxillary trace as a difference between org. trace and fault trace.
            for (int i = 0; i < length; i++)
            {
                auxtrace[i] = buffer[i] - faulttrace[i];
            }

            List<peak_t> positivePeaks = new List<peak_t>();
            // Sensitivity 3 finds even small humps; the filter below removes those under 40.
            searchPositivePeaks(ref auxtrace, 3, ref positivePeaks);
            int minStart = start - minDistance;
            if (minStart < 0)
                minStart = 0;
            // Keeps humps between start - 10 and length that reach at least 40 and are at least 3
            // tall.
            removeSmallPositivePeaks(ref positivePeaks, minStart, length, minDistance, 1, 40);

            // Wir überprüfen ob der erste Peak innerhalb der Tabelle liegt.
            if (positivePeaks.Count == 0)
                return FaultPosition.NoBreakdown;


            peak_t faultPeak = new peak_t();
            faultPeak.peakY = 0;
            faultPeak.peakX = 0;
            faultPeak.backwardReverseX = 0;

            // First hump in index order that is above 30, more than 25 tall and more than 5
            // samples past start.
            for (int i = 0; i < positivePeaks.Count; i++)
            {
                if (positivePeaks[i].peakY > 30 && positivePeaks[i].h > 25 && positivePeaks[i].peakX > 0 && positivePeaks[i].peakX > (start + 5))
                {
                    faultPeak = positivePeaks[i];
                    break;
                }                
            }


            if (faultPeak.peakX == 0) // Der Versuch den Falsch peak innerhalb der Tabelle zu finden ist fehlgeschlagen.
                return FaultPosition.NoMatch;
            pos = faultPeak.peakX;

            // Wir überprüfen ob es vor dem fault ein Anstieg gibt.
            int lastMax = start;
            // lastMax ends at the last sample of a non-decreasing run of values of at least 126
            // starting from start; more than 10 samples in a row outside that run end the walk. If
            // buffer[start] is below 126, lastMax stays at start.
            int potLastMax = 0;
            for (int i = (int)start; i < buffer.Length; i++)
            {
                if (buffer[lastMax] <= buffer[i] && buffer[i] >= 126)
                {
                    lastMax = i;
                    potLastMax = 0;
                }
                else
                {
                    potLastMax++;
                    if (potLastMax > minDistance)
                        break;
                }
            }

            // A saturated sample in the fault trace between the end of that run and the breakdown
            // means the difference comes from overdrive, not from a breakdown. The walk stops at
            // the end of the fault trace.
            for (int i = lastMax + 5; i < pos + minDistance && i < faulttrace.Length; i++)
            {
                if (faulttrace[i] >= 126) // Es gibt eine steigende Zäpfel vor dem Breakdown
                {
                    return FaultPosition.NoMatch;
                }
            }

            // The foot of the hump is searched on auxtrace and the walk stops as soon as the
            // difference goes negative.
            pos = faultPeak.peakX;
            if (!searchDownBackwardForRootPoint(ref auxtrace, ref pos, true)) // Wir gehen von oben nach unten und suchen ein lokales Minimum
                return FaultPosition.NoMatch;              // Wenn wir wirklich das Fault gemessen haben
                                                           // versuchen wir uns den Offset zu holen
                                                           // (alle differenzen von 0 zum Trace greifen wo der Fehler gemessen wurde.


            Dictionary<int, int> first10Values = new Dictionary<int, int>();
            // Largest absolute difference between start and the foot; used to recognise a large
            // offset very close to start.
            int maxOffsetAmount = 0;
            if (start < pos)
            {
                // Counts how often each difference value occurs between start and the foot.
                for (int i = start; i < pos; i++)
                {
                    if (first10Values.ContainsKey(auxtrace[i]))
                        first10Values[auxtrace[i]]++;
                    else
                        first10Values[auxtrace[i]] = 1;

                    if (Math.Abs(auxtrace[i]) > maxOffsetAmount)
                        maxOffsetAmount = Math.Abs(auxtrace[i]);
                }

                int maxPos = 0;
                // Picks the most frequent value; ties go to whichever key the dictionary
                // enumerates first.
                for (int i = 1; i < first10Values.Keys.Count; i++)
                {
                    if (first10Values[first10Values.Keys.ElementAt(i)] > first10Values[first10Values.Keys.ElementAt(maxPos)])
                        maxPos = i;
                }
                offset = first10Values.Keys.ElementAt(maxPos);
            }
            
            // A foot within 30 samples of start with differences above 40 before it is reported as
            // probable rather than Ok, unless relaxed.
            if(!relaxed && pos < start + 30 && maxOffsetAmount > 40)
                return FaultPosition.ProbableFailureFound;

            if (start < pos && pos < length) // Wenn wir wirklich das Fault gemessen haben
            {
                int i = pos;
                // Steps back at most 5 samples while the difference is at least 2 and still rising
                // by at least 2 per sample. Example: differences 1, 4, 8, 13 at pos - 2 .. pos + 1
                // step back twice and stop at the 1, so pos ends at pos - 2.
                while (i > start && i > pos - 5)
                {
                    int diff = auxtrace[i + 1] - auxtrace[i]; // Wir überprüfen ob wir direkt am fault sind. Wenn nicht setzen wir ihn ein bisschen höher.
                    if (auxtrace[i] < 2 || diff < 2)
                        break;
                    i--;
                }
                pos = i;
            }
            return FaultPosition.Ok;
        }

        /// <summary>
        /// Returns the current auxtrace as a single green line for plotting; the data come from
        /// whichever analysis last rebuilt auxtrace.
        /// </summary>
        public DebugLines[] DataRowsToDraw()
        {
            List<DebugLines> retList = null;

            if (auxtrace != null)
            {
                if (retList == null)
                    retList = new List<DebugLines>();

                DebugLines lines;
                lines.dataPoints = new double[auxtrace.Length];
                for (int i = 0; i < auxtrace.Length; i++)
                {
                    lines.dataPoints[i] = auxtrace[i];
                }
                lines.drawingColor = Color.Green;
                retList.Add(lines);
            }
            return retList.ToArray();
        }


        /// <summary>
        /// Filters negative peaks in place. It first drops peaks that are not below level, have h
        /// under 3 or lie outside start..end. Then, from the last peak backward, it drops each
        /// earlier peak that is not deeper than the later peak's depth divided by divider. The
        /// height argument is not read.
        /// </summary>
        void removeSmallPeaks(ref List<peak_t> peaks, int start, int end, int height, int divider, int level )
        {
            // Guards the division below against 0.
            if (divider == 0)
                divider = 1;

            int i = 0;
            // Removing at i shifts the next peak into i, so i advances only when nothing is
            // removed.
            while (i < peaks.Count)
            {
                // Wir entfernen alle peaks die nicht hoch genug sind und alle peaks die außerhalb der Tabelle liegen.
                if (peaks[i].peakY > level || peaks[i].peakX > end || peaks[i].h < 3 || peaks[i].peakX < start)
                {
                    peaks.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // Wir entfernen alle peaks die einen benachbarten peak haben, der viel höher ist.
            for (i = peaks.Count - 1; i > 0; i--)
            {
                // Compares every earlier peak j with peak i; both loops walk the list while it
                // shrinks.
                int j = 0;
                // Negative for dips; with divider 2 and peakY -20 this is -10.
                int minHeight = peaks[i].peakY / divider;

                while (j < i)
                {
                   // With the numbers above the test is peakY[j] - 10 > -20, so earlier dips
                   // shallower than -10 are removed; i is decremented so it keeps pointing at the
                   // same later peak.
                   if( peaks[j].peakY + minHeight > peaks[i].peakY)
                    {
                        peaks.RemoveAt(j);
                        i--;
                        continue;
                    }
                    j++;
                }
            }

        }

        /// <summary>
        /// Mirror of removeSmallPeaks for humps: drops peaks below level, shorter than 3 or outside
        /// start..end, then drops earlier peaks lower than the later peak's height divided by
        /// divider. Example with divider 2: a later hump of 41 gives 41 / 2 = 20, so earlier humps
        /// below 21 go; with divider 1 only earlier humps below 0 would go.
        /// </summary>
        void removeSmallPositivePeaks(ref List<peak_t> peaks, int start, int end, int height, int divider, int level)
        {
            if (divider == 0)
                divider = 1;

            int i = 0;
            while (i < peaks.Count)
            {
                // Wir entfernen alle peaks die nicht hoch genug sind und alle peaks die außerhalb der Tabelle liegen.
                if (peaks[i].peakY < level || peaks[i].peakX > end || peaks[i].h < 3 || peaks[i].peakX < start )
                {
                    peaks.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // Wir entfernen alle peaks die einen benachbarten peak haben, der viel höher ist.
            for (i = peaks.Count - 1; i > 0; i--)
            {
                int j = 0;

                int minHeight = peaks[i].peakY / divider;
                while (j < i)
                {
                    if (peaks[j].peakY + minHeight < peaks[i].peakY)
                    {
                        peaks.RemoveAt(j);
                        i--;
                        continue;
                    }
                    j++;
                }
            }
        }


        /// <summary>
        /// Finds dips in buffer that have a matching dip in a coefficient-derived auxtrace between
        /// start and cablend, ranks them by the depth of the aux dip, and returns a Transformer for
        /// each refined position past zeroPos + ignoreAtBeginning. Returns null when cablend - 10
        /// is before start.
        /// </summary>
        public Transformer[] SearchTransformer(int start, int zeroPos, int cablend, int ignoreAtBeginning)
        {
            // Stays 10 samples short of the cable end, then moves back to the low point before it.
            cablend -= minDistance;
            if (cablend < start)
                return null;

            searchForNextReversePoint(ref buffer, cablend, DIR.backward, HILL.down, 4, 4, ref cablend);

            sh = new simple_haar();

            // Rounds log2 of the length to the nearest integer to get a power-of-two size: length
            // 3000 gives 11.55 → 12 → 4096 with zero padding, length 2500 gives 11.29 → 11 → 2048
            // and drops the samples beyond.
            double tdus = buffer.Length;
            tdus = Math.Log(tdus) / Math.Log(2.0);
            /* 2. Lowpass-Filterung */
            short low = Convert.ToInt16(tdus);
            int count = 1 << low;
            double[] tmp = new double[count];
            for (int i = 0; i < count; i++)
            {
                if (i < buffer.Length)
                    tmp[i] = buffer[i];
                else
                    tmp[i] = 0;
            }


            sh = new simple_haar();
            sh.wavelet_calc(tmp);            

            // Takes the last coefficient array after wavelet_calc, scales it by -5 and writes each
            // value into two neighbouring slots, so auxtrace is twice as long as that array; the
            // last pair stays 0 because the loop stops one short.
            double[] tmp2 = (double[])sh.coef[sh.coef.Count - 1];
            auxtrace = new int[tmp2.Length * 2];
            for (int i = 0; i < tmp2.Length - 1; i++)
            {
                double a = tmp2[i] * -5.0;
                auxtrace[i * 2] = Convert.ToInt16(a);
                auxtrace[i * 2 + 1] = auxtrace[i * 2];
            }

            // Aux dips need sensitivity 2, depth below -3 and a third of a later dip's depth to
            // survive.
            negativePeaksAux = new List<peak_t>();
            searchNegativePeaks(ref auxtrace, 2, ref negativePeaksAux);
            removeSmallPeaks(ref negativePeaksAux, start, cablend, 3, 3, -3);

            // Buffer dips need sensitivity 3 and depth below -5, and earlier dips must reach half
            // a later dip's depth.
            negativePeaks = new List<peak_t>();
            searchNegativePeaks(ref buffer, 3, ref negativePeaks);
            removeSmallPeaks(ref negativePeaks, start, cablend, 5, 2, -5);

            sectAux = new List<SectAux>();


            // Pairs each buffer dip with the last aux dip before it. An aux dip with no buffer dip
            // after it is removed, and aux dips followed by another aux dip that also precedes the
            // same buffer dip are removed too. Since both lists are in increasing peakX order,
            // each buffer dip receives at most one aux dip.
            for (int i = 0; i < negativePeaksAux.Count; )
            {
                int j;
                for (j = 0; j < negativePeaks.Count; j++)
                {
                    if (negativePeaks[j].peakX > negativePeaksAux[i].peakX)
                        break;
                }

                if (j == negativePeaks.Count)
                {
                    negativePeaksAux.RemoveAt(i);
                    continue;
                }

                while (i + 1 < negativePeaksAux.Count && (negativePeaksAux[i + 1].peakX < negativePeaks[j].peakX))
                    negativePeaksAux.RemoveAt(i);

                SectAux sect = new SectAux();
                sect.org = negativePeaks[j];
                sect.aux = negativePeaksAux[i];

                sectAux.Add(sect);
                i++;
            }

            // Starts at the aux dip's backward flank top and, while auxtrace there is below 5,
            // moves back to the next maximum, at most twice.
            for (int i = 0; i < sectAux.Count; i++)
            {
                SectAux s = sectAux[i];
                s.x = s.aux.backwardReverseX;
                if (auxtrace[s.x] < 5)
                {
                    searchForNextReversePoint(ref auxtrace, s.x, DIR.backward, HILL.up, 3, 3, ref s.x);
                }

                if (auxtrace[s.x] < 5)
                {
                    searchForNextReversePoint(ref auxtrace, s.x, DIR.backward, HILL.up, 3, 3, ref s.x);
                }
                sectAux[i] = s;
            }

            for (int i = 0; i < sectAux.Count; i++)
            {
                SectAux s = sectAux[i];
                // Deeper aux dips give larger strengths.
                s.signalStrength = s.aux.peakY * -1;
                sectAux[i] = s;
            }

            // Exchange sort that leaves sectAux in descending signalStrength order.
            for (int i = 0; i < sectAux.Count; i++)
            {                
                for (int j = i + 1; j < sectAux.Count; j++)
                {
                    SectAux val = sectAux[i];
                    SectAux val2 = sectAux[j];
                    if (val2.signalStrength > val.signalStrength)
                    {
                        sectAux[i] = val2;
                        sectAux[j] = val;
                    }
                }
            }


            List<Transformer> retList = new List<Transformer>();
            for (int i = 0; i < sectAux.Count; i++)
            {
                SectAux s = sectAux[i];
                // Positions at or before zeroPos + ignoreAtBeginning are skipped; the order stays
                // by strength, not by position.
                if(s.x > zeroPos + ignoreAtBeginning)
                    retList.Add(new Transformer(s.x, 100));
            }


            return retList.ToArray();
        }

        /// <summary>
        /// Orders peaks by ascending peakX for List.Sort.
        /// </summary>
        private static int ComparePeaksByPeakX(peak_t x, peak_t y)
        {
            if (x.peakX == y.peakX)
                return 0;
            if (x.peakX > y.peakX)
                return 1;
            return -1;
        }

        /// <summary>
        /// Value set by the last cable-end analysis that reached that point.
        /// </summary>
        public int EndOfStartPulse()
        {
            return endOfStartPulse;
        }

        /// <summary>
        /// Peak index of the last Short or Open result.
        /// </summary>
        public int CableEndPeak()
        {
            return cableEndPeak;
        }

        /// <summary>
        /// Earlier cable-end classifier. It pairs buffer peaks of both signs with aux peaks, merges
        /// them in index order, and starts from the last one. Earlier peaks that stand out above a
        /// decaying damping curve can replace it, and the chosen peak's sign, position and
        /// surroundings give NoCable, Short, OnGround or Open. pos and range describe the reported
        /// region.
        /// </summary>
        public CableEnd DetermineCableEndPositionOld(int endofTestLead, out int pos, out int range)
        {
            peak_t biggestPeak= new peak_t();
            pos = 0;
            range = 0;
            {
                // Builds auxtrace the same way as SearchTransformer: power-of-two padding, last
                // coefficient array, scale by -5, each value doubled.
                sh = new simple_haar();

                double tdus = buffer.Length;
                tdus = Math.Log(tdus) / Math.Log(2.0);
                /* 2. Lowpass-Filterung */
                short low = Convert.ToInt16(tdus);
                int j = 1 << low;
                double[] tmp = new double[j];
                for (int i = 0; i < j; i++)
                {
                    if (i < buffer.Length)
                        tmp[i] = buffer[i];
                    else
                        tmp[i] = 0;
                }


                sh = new simple_haar();
                sh.wavelet_calc(tmp);

                double[] tmp2 = (double[])sh.coef[sh.coef.Count - 1];
                auxtrace = new int[tmp2.Length * 2];
                for (int i = 0; i < tmp2.Length - 1; i++)
                {
                    double a = tmp2[i] * -5.0;
                    auxtrace[i * 2] = Convert.ToInt16(a);
                    auxtrace[i * 2 + 1] = auxtrace[i * 2];
                }
            }

            // Peaks auf "Aux" suchen
            negativePeaksAux = new List<peak_t>();
            // Aux dips with sensitivity 2, depth below -5 and a third of later depths.
            searchNegativePeaks(ref auxtrace, 2, ref negativePeaksAux);
            removeSmallPeaks(ref negativePeaksAux, 0, buffer.Length, 5, 3, -5);


            positivePeaksAux = new List<peak_t>();
            searchPositivePeaks(ref auxtrace, 2, ref positivePeaksAux);
            // Aux humps with sensitivity 2, height above 5 and half of later heights.
            removeSmallPositivePeaks(ref positivePeaksAux, 0, buffer.Length, 5, 2, 5);


            // Peaks suchen
            negativePeaks = new List<peak_t>();
            // Buffer dips below -12 and buffer humps above 10, each needing half of a later peak's
            // size.
            searchNegativePeaks(ref buffer, 3, ref negativePeaks);
            removeSmallPeaks(ref negativePeaks, 0, buffer.Length, 12, 2, -12);

            positivePeaks = new List<peak_t>();
            searchPositivePeaks(ref buffer, 3, ref positivePeaks);
            removeSmallPositivePeaks(ref positivePeaks, 0, buffer.Length, minDistance, 2, minDistance);





            //Peaks bearbeiten
            sectAux = new List<SectAux>();
            
            // Same pairing as in SearchTransformer: each buffer dip gets the last aux dip before
            // it, and unmatched aux dips are removed.
            for (int i = 0; i < negativePeaksAux.Count; )
            {
                int j;
                for (j = 0; j < negativePeaks.Count; j++)
                {
                    if (negativePeaks[j].peakX > negativePeaksAux[i].peakX)
                        break;
                }

                if (j == negativePeaks.Count)
                {
                    negativePeaksAux.RemoveAt(i);
                    continue;
                }

                while (i + 1 < negativePeaksAux.Count && (negativePeaksAux[i + 1].peakX < negativePeaks[j].peakX))
                    negativePeaksAux.RemoveAt(i);

                SectAux sect = new SectAux();
                sect.org = negativePeaks[j];
                sect.aux = negativePeaksAux[i];

                sectAux.Add(sect);
                i++;
            }


            // Wir präzesieren die Position
            negativePeaks = new List<peak_t>();
            // negativePeaks is rebuilt with only the paired buffer dips; the refined x is computed
            // but not used for the result below.
            for (int i = 0; i < sectAux.Count; i++)
            {
                SectAux s = sectAux[i];
                negativePeaks.Add(s.org);
                s.x = s.aux.backwardReverseX;
                if (auxtrace[s.x] < 5)
                {
                    searchForNextReversePoint(ref auxtrace, s.x, DIR.backward, HILL.up, 3, 3, ref s.x);
                }

                if (auxtrace[s.x] < 5)
                {
                    searchForNextReversePoint(ref auxtrace, s.x, DIR.backward, HILL.up, 3, 3, ref s.x);
                }
                sectAux[i] = s;
            }



            // Positive Peaks mit "Aux" verknüpfen
            List<SectAux> sectAuxPositive = new List<SectAux>();
            // Same pairing for humps, producing sectAuxPositive.
            for (int i = 0; i < positivePeaksAux.Count; )
            {
                int j;
                for (j = 0; j < positivePeaks.Count; j++)
                {
                    if (positivePeaks[j].peakX > positivePeaksAux[i].peakX)
                        break;
                }

                if (j == positivePeaks.Count)
                {
                    positivePeaksAux.RemoveAt(i);
                    continue;
                }

                while (i + 1 < positivePeaksAux.Count && (positivePeaksAux[i + 1].peakX < positivePeaks[j].peakX))
                    positivePeaksAux.RemoveAt(i);

                SectAux sect = new SectAux();
                sect.org = positivePeaks[j];
                sect.aux = positivePeaksAux[i];

                sectAuxPositive.Add(sect);
                i++;
            }


            // Wir präzesieren die Position
            positivePeaks = new List<peak_t>();
            for (int i = 0; i < sectAuxPositive.Count; i++)
            {
                SectAux s = sectAuxPositive[i];
                positivePeaks.Add(s.org);
                s.x = s.aux.backwardReverseX;
                if (auxtrace[s.x] < 5)
                {
                    searchForNextReversePoint(ref auxtrace, s.x, DIR.backward, HILL.up, 3, 3, ref s.x);
                }

                if (auxtrace[s.x] < 5)
                {
                    searchForNextReversePoint(ref auxtrace, s.x, DIR.backward, HILL.up, 3, 3, ref s.x);
                }
                sectAuxPositive[i] = s;
            }



            // Wir vereinen Positive und Negative Peaks in eine Liste
            List<peak_t> potPeaks = positivePeaks;
            // potPeaks is the same list object as positivePeaks, so after this the positivePeaks
            // field holds both signs.
            potPeaks.AddRange(negativePeaks);

            // Wir sortieren die PotPeaks
            potPeaks.Sort(ComparePeaksByPeakX);

            // Wir holen den allerhöchsten Peak
            biggestPeak.index = -1;
            biggestPeak.peakY = 0;
            biggestPeak.peakX = 0;
            biggestPeak.backwardReverseX = 0;
            biggestPeak.forwardReverseX = 0;
            // The candidate starts as the last peak in the trace; an empty list means NoCable.
            int lastIndex = potPeaks.Count - 1;
            if (lastIndex >= 0)
            {
                biggestPeak = potPeaks[lastIndex];
            }
            else
            {
                endOfStartPulse = 0;
                return CableEnd.NoCable;
            }
            // The first peak's forward flank end marks the end of the start pulse.
            endOfStartPulse = potPeaks[0].forwardReverseX;
            // Wir erstellen uns die Gedämpfte Kuve
            damping = new int[biggestPeak.peakX + 1];
            // damping[j] = 800 / ln(20 + j / 2) - 120, floored at 1: j 0 gives 147, j 200 gives
            // 47, j 1000 gives 8, j 2000 gives -4.5 and so 1.
            for (int j = 0; j < damping.Length; j++)
            {
                double calcPoint = j;
                calcPoint = 800 / Math.Log(20 + calcPoint / 2) - 120;

                if (calcPoint > 10000)
                    calcPoint = 10000;
                if (calcPoint < -10000)
                    calcPoint = -1000;
                if (calcPoint < 1)
                    calcPoint = 1;

                damping[j] = Convert.ToInt16(calcPoint);
            }

            // Wir verschieben die gedämpfte Kuve nach oben oder unten
            int offsetToHighestPoint = biggestPeak.peakY;
            if (offsetToHighestPoint < 0)
                offsetToHighestPoint *= (-1);
            // Shifts the curve so it passes through the candidate's absolute height. Example: a
            // peak of -30 at 1000 gives 30 - 8 = 22, and damping[200] becomes 69.
            offsetToHighestPoint -= damping[biggestPeak.peakX];

            for (int j = 0; j < damping.Length; j++)
                damping[j] += offsetToHighestPoint;

            // Wir suchen weiter wenn wir nicht direkt im Kabel liegen
            for (int j = lastIndex - 1; j >= 0; j--)
            {
                // Stops before peaks within 10 samples of the test lead end, or within 20 when the
                // current candidate is clearly large (above 20, or above 5 beyond index 100).
                if (potPeaks[j].peakX < endofTestLead + minDistance || ((potPeaks[j].peakX < endofTestLead + 20) && (biggestPeak.peakY > 20 || (biggestPeak.peakY > 5 && biggestPeak.peakX > 100))))
                    break;

                offsetToHighestPoint = potPeaks[j].peakY;
                bool potPosPeak = false;
                if (offsetToHighestPoint < 0)
                {
                    offsetToHighestPoint *= (-1);
                    potPosPeak = true;
                }

                // Excess of this earlier peak over the curve at its position.
                offsetToHighestPoint -= damping[potPeaks[j].peakX];

                // Humps need any positive excess and dips an excess above 10. Continuing the
                // example, a dip of -80 at 200 gives 80 - 69 = 11, so it becomes the candidate.
                if ((offsetToHighestPoint > 0 && potPosPeak == false) ||
                    (offsetToHighestPoint > minDistance && potPosPeak != false))
                {
                    biggestPeak = potPeaks[j];
                    // Raises the curve before the new candidate by its excess, so later peaks
                    // further back must exceed it as well.
                    for (int ji = 0; ji < biggestPeak.peakX - 1; ji++)
                        damping[ji] += offsetToHighestPoint;
                }
            }

            // Advances past the test lead until the trace dips below -5, then until it comes back
            // above 0.
            endOfTestLeadAndPositive = endofTestLead;
            while (endOfTestLeadAndPositive < buffer.Length)
            {
                if (buffer[endOfTestLeadAndPositive] < -5)
                    break;
                ++endOfTestLeadAndPositive;
            }
            while (endOfTestLeadAndPositive < buffer.Length)
            {
                if (buffer[endOfTestLeadAndPositive] > 0)
                    break;
                ++endOfTestLeadAndPositive;
            }

            // If that return happens beyond five times the test lead end (200 for a lead end of
            // 40) and the candidate is small or near the lead, the result is NoCable with range at
            // least 400.
            if(endOfTestLeadAndPositive > endofTestLead * 5)
            {
                if (biggestPeak.peakY <= 20 || biggestPeak.peakX <= endofTestLead + 20)
                {
                    pos = potPeaks[0].backwardReverseX;
                    range = potPeaks[0].forwardReverseX;
                    if (range < 400)
                        range = 400;
                    return CableEnd.NoCable;
                }
            }
            
            // Defaults for a dip: pos at the backward flank top, range starting at the dip itself.
            pos = biggestPeak.backwardReverseX;
            range = biggestPeak.peakX;
            cableEndPeak = biggestPeak.peakX;
            if (biggestPeak.peakY < 0)
            {
                // Wir suchen die Zeit wann die refernezlinie wieder gekreuzt wird.                
                searchForNextReversePoint(ref buffer, range, DIR.forward, HILL.up, 3, 3, ref range);
                // range moves forward to the top of the rise after the dip, and once more if the
                // trace there is still below -20; it is then capped at pos + 200.
                if(buffer[range] < -20)
                    searchForNextReversePoint(ref buffer, range, DIR.forward, HILL.up, 3, 3, ref range);   
                if(range > pos + 200)
                    range = pos + 200;

                // A dip that starts within 20 samples of the test lead end is not reported as a
                // short.
                if(pos < endofTestLead + 20)
                {
                    return CableEnd.NoCable;
                }

                return CableEnd.Short;
            }
            else
            {
                // For a hump, pos is the foot of its left flank found by
                // searchDownBackwardForRootPoint.
                pos = biggestPeak.peakX;
                searchDownBackwardForRootPoint(ref buffer, ref pos, true); // Wir finden den Punkt auf der linken Seite wo wir starten sollen.


                // Wir suchen die Zeit wann die refernezlinie wieder gekreuzt wird.
                searchForNextReversePoint(ref buffer, range + minDistance, DIR.forward, HILL.down, 3, 3, ref range);
                // range moves from 10 past the peak to the next low, and once more if that low is
                // still above 20.
                if(buffer[range] > 20)
                    searchForNextReversePoint(ref buffer, range, DIR.forward, HILL.down, 3, 3, ref range);

                if (range > pos + 200)
                    range = pos + 200;
                // The floor is applied after the cap, so range ends between 200 and pos + 200.
                if (range < 200)
                    range = 200;

                // With the hump within 100 samples, an earlier dip deeper than the hump is high
                // (for example -35 against a hump of 30) gives OnGround.
                if ( pos < 100 )
                {
                    for (int j = lastIndex - 1; j >= 0; j--)
                    {
                        if (potPeaks[j].peakX < pos &&
                            potPeaks[j].peakY <= 0 && 
                            potPeaks[j].peakY < biggestPeak.peakY * -1)
                        {
                            return CableEnd.OnGround;
                        }
                    }
                }

                if(pos < endofTestLead + 20 )
                {
                    return CableEnd.NoCable;
                }
                return CableEnd.Open;
            }
        }



        /// <summary>
        /// Applies a 20-tap FIR in place whose weights are h minus w: the centre tap k = 10 gets 1
        /// - 0.2 = 0.8 and the next gets about 0 - 0.187. Each output at i is built from the 20
        /// samples before i, and the first 20 outputs are 0.
        /// </summary>
        void filter(ref int[] buffer)
        {
            int j = 20;
            double omega = 2 * Math.PI * 0.1;
            double omega2 = Math.PI;
            double[] w = new double[j];
            double[] h = new double[j];
            double[] h2 = new double[j];

            for (int i = 0; i < j; i++)
            {
                // The centre tap is handled apart because sin(x)/x has no value at 0; the limit
                // values are used instead.
                if (i - j / 2 == 0)
                {
                    w[i] = omega / Math.PI;
                    h[i] = omega2 / Math.PI;
                    h2[i] = 1;
                }
                else
                {
                    w[i] = Math.Sin(omega * (i - j / 2)) / (Math.PI * (i - j / 2));
                    h[i] = Math.Sin(omega2 * (i - j / 2)) / (Math.PI * (i - j / 2));
                    h2[i] = Math.Sin(Math.PI * (i - j / 2)) / (Math.PI * (i - j / 2));
                }
            }

            double[] retVal = new double[buffer.Length];
            for (int i = j; i < buffer.Length; i++)
            {
                retVal[i] = 0;
                for (int k = 0; k < j; k++)
                {
                    // The centre weight applies to buffer[i - 10], so features move 10 samples
                    // later in the output.
                    retVal[i] += buffer[i - j + k] * (h[k] - w[k]);
                }
            }
            for (int i = 0; i < buffer.Length; i++)
            {
                // Adding 0.5 before the int cast rounds positive values to nearest but moves
                // negative values toward zero.
                buffer[i] = (int)(retVal[i] + (0.5));
            }
        }

        /// <summary>
        /// Computes p.area as the summed distance between the trace and a baseline over a window
        /// around the peak, recording every visited sample in the integral lists. It returns early,
        /// keeping the area reached so far, if the trace crosses backwardReverseY or the buffer
        /// ends; with no forward span it leaves the lists null.
        /// </summary>
        void integralPeak(ref peak_t p)
        {
            int rangeX = p.forwardReverseX - p.backwardReverseX;
            if (rangeX <= 0)
                return;

            p.integralX = new List<int>();
            p.integralY1 = new List<int>();
            p.integralY2 = new List<int>();
            // The window is limited to 2 * h on each side: peakX 100 with h 15 gives at most
            // 70..129, further cut to the flank turning points.
            int x = Math.Max(p.backwardReverseX, p.peakX-2*p.h);
            int y = p.backwardReverseY;
            // The baseline is the flank end closer to the peak: the higher end for humps, the
            // lower end for dips.
            if (p.positive)
            {
                if (p.forwardReverseY > y)
                    y = p.forwardReverseY;
            }
            else
            {
                if (p.forwardReverseY < y)
                    y = p.forwardReverseY;
            }
            p.area = 0;

            // xend is exclusive.
            int xend = Math.Min(p.forwardReverseX, p.peakX + 2* p.h);

            do
            {
                if (x >= xend)
                    break;

                if (x >= buffer.Length)
                    return;

                int yMostBackside = y;

                if (p.positive)
                {
                    // A hump stops once the trace falls below its backward flank level; a sample
                    // between that level and the baseline adds 0 because the baseline is clipped
                    // to it.
                    if (buffer[x] < p.backwardReverseY)
                        return;
                    if (buffer[x] < y)
                        yMostBackside = buffer[x];
                }
                else
                {
                    if (buffer[x] > p.backwardReverseY)
                        return;
                    if (buffer[x] > y)
                        yMostBackside = buffer[x];
                }
                p.integralX.Add(x);
                p.integralY1.Add(buffer[x]);
                p.integralY2.Add(yMostBackside);
                // Example for a hump with flank ends 2 and 6: baseline 6, a sample of 10 adds 4, a
                // sample of 5 adds 0, and a sample of 1 ends the loop.
                int yAbs = Math.Abs(p.integralY1.Last() - p.integralY2.Last());
                p.area += yAbs;
                x++;
            } while (x < buffer.Length);
        }

        /// <summary>
        /// Current cable-end classifier. It finds dips and humps in buffer with sensitivity 10,
        /// weighs each by integralPeak area and keeps those at least 10 tall with area 400. It
        /// starts from the last survivor and lets earlier peaks that stand out above the damping
        /// curve and have a larger area replace it, then reports Short, Open or NoCable.
        /// rangeOverall is the larger of the chosen forward flank end and range.
        /// </summary>
        public CableEnd DetermineCableEndPosition(int endofTestLead, out int pos, out int range, out int rangeOverall)
        {
            pos = 0;
            range = 0;
            rangeOverall = 0;
            // Alle Peaks suchen
            negativePeaks = new List<peak_t>();
            // Dips must lie below zero; humps are kept whatever their sign.
            searchNegativePeaks(ref buffer, minDistance, ref negativePeaks);

            positivePeaks = new List<peak_t>();
            searchPositivePeaksNew(ref buffer, minDistance, ref positivePeaks);

            List<peak_t> potPeaksPositive = new List<peak_t>(); // Positive Peaks + IntegralProperties
            List<peak_t> potPeaksFiltered = new List<peak_t>(); // Positive and negative peaks + IntegralProperties (only small)

            foreach (peak_t p in positivePeaks )
            {
                peak_t p2 = p;

                p2.positive = true;

                // Each peak gets its sign flag before integration, because integralPeak chooses
                // its baseline from it.
                integralPeak(ref p2);

                potPeaksFiltered.Add(p2);
                potPeaksPositive.Add(p2);
            }

            positivePeaks = potPeaksPositive;


            


            List<peak_t> potPeaksNegative = new List<peak_t>(); // Negative Peaks + IntegralProperties
            foreach (peak_t p in negativePeaks)
            {
                peak_t p2 = p;

                p2.positive = false;

                integralPeak(ref p2);

                potPeaksNegative.Add(p2);
                potPeaksFiltered.Add(p2);
            }
            negativePeaks = potPeaksNegative;

            // potPeaksFiltered holds peaks of both signs in index order.
            potPeaksFiltered.Sort(ComparePeaksByPeakX);

            // Wir holen den allerhöchsten Peak
            peak_t biggestPeak = new peak_t();
            biggestPeak.index = -1;
            biggestPeak.peakY = 0;
            biggestPeak.peakX = 0;
            biggestPeak.backwardReverseX = 0;
            biggestPeak.forwardReverseX = 0;
            int i = potPeaksFiltered.Count - 1;
            // An empty list returns NoCable without changing endOfStartPulse.
            if (i < 0)
            {
                return CableEnd.NoCable;
            }
            // Drops peaks shorter than 10 or with area under 400.
            for ( int j = 0; j < potPeaksFiltered.Count; )
            {
                peak_t p = potPeaksFiltered[j];
                if (p.h < minDistance || p.area < 400)
                {
                    potPeaksFiltered.RemoveAt(j);
                }
                else
                {
                    ++j;
                }
            }
            biggestPeak = new peak_t();
            biggestPeak.index = -1;
            biggestPeak.peakY = 0;
            biggestPeak.peakX = 0;
            biggestPeak.backwardReverseX = 0;
            biggestPeak.forwardReverseX = 0;
            i = potPeaksFiltered.Count - 1;
            if (i >= 0)
            {
                // The last surviving peak is the starting candidate.
                biggestPeak = potPeaksFiltered[i];
            }
            else
            {
                endOfStartPulse = 0;
                return CableEnd.NoCable;
            }
            // A trailing edge longer than 4*h suggests a long tail rather than a clean reflection,
            // so the previous peak is used. If there is none, the edge is cut to 5*h, but not past
            // the end of the buffer.
            if (biggestPeak.forwardReverseX - biggestPeak.peakX > 4 * biggestPeak.h)
            {
                if (potPeaksFiltered.Count > 1)
                {
                    i = potPeaksFiltered.Count - 2;
                    biggestPeak = potPeaksFiltered[i];
                }
                else
                {
                    biggestPeak.forwardReverseX = Math.Min(biggestPeak.peakX + 5 * biggestPeak.h, buffer.Length - 1);
                    biggestPeak.forwardReverseY = buffer[biggestPeak.forwardReverseX];
                }
            }
            // Taken before the damping search, so it keeps the end from this first candidate even
            // if another peak is chosen later.
            rangeOverall = biggestPeak.forwardReverseX;
            // Wir erstellen uns die Gedämpfte Kuve
            damping = new int[biggestPeak.peakX + 1];
            for (int j = 0; j < damping.Length; j++)
            {
                double calcPoint = j;
                calcPoint = 800 / Math.Log(20 + calcPoint / 2) - 120;

                if (calcPoint > 10000)
                    calcPoint = 10000;
                if (calcPoint < -10000)
                    calcPoint = -1000;
                if (calcPoint < 1)
                    calcPoint = 1;

                damping[j] = Convert.ToInt16(calcPoint);
            }

            // Wir verschieben die gedämpfte Kuve nach oben oder unten
            int offsetToHighestPoint = biggestPeak.peakY;
            if (offsetToHighestPoint < 0)
                offsetToHighestPoint *= (-1);
            offsetToHighestPoint -= damping[biggestPeak.peakX];

            for (int j = 0; j < damping.Length; j++)
                damping[j] += offsetToHighestPoint;

            // Wir suchen weiter wenn wir nicht direkt im Kabel liegen
            for (int j = i - 1; j >= 0; j--)
            {
                // Earlier peaks within 20 samples of the test lead end are not considered, nor
                // anything before them.
                if (potPeaksFiltered[j].peakX < endofTestLead + 20)
                    break;

                offsetToHighestPoint = potPeaksFiltered[j].peakY;
                bool potPosPeak = false;
                if (offsetToHighestPoint < 0)
                {
                    offsetToHighestPoint *= (-1);
                    potPosPeak = true;
                }

                // Same curve test as in DetermineCableEndPositionOld: humps need any excess, dips
                // an excess above 10.
                offsetToHighestPoint -= damping[potPeaksFiltered[j].peakX];

                //Find biggest peak
                if ((offsetToHighestPoint > 0 && potPosPeak == false) ||
                    (offsetToHighestPoint > minDistance && potPosPeak != false))
                {
                    // Unlike the old method, a peak that clears the curve must also have a larger
                    // area to replace the candidate.
                    if (potPeaksFiltered[j].area > biggestPeak.area)
                    {
                        biggestPeak = potPeaksFiltered[j];
                        for (int ji = 0; ji < biggestPeak.peakX - 1; ji++)
                            damping[ji] += offsetToHighestPoint;
                    }
                }
            }

            // range has not been set since the start of the method, so it takes the chosen peak's
            // forward flank end.
            if (range == 0)
            {
                    range = biggestPeak.forwardReverseX;
            }
            if (rangeOverall < range)
            {
                rangeOverall = range;
            }
            
            {
                // A dip past the test lead end with area above 1000 is a short; pos is its
                // backward flank top and range stays at its forward flank end.
                if (!biggestPeak.positive && biggestPeak.area > 1000.0 && biggestPeak.peakX > endofTestLead)
                {
                    pos = biggestPeak.backwardReverseX;
                    cableEndPeak = biggestPeak.peakX;
                    return CableEnd.Short;
                }
                // A hump past the test lead end with area above 1000 is open; pos and range are
                // refined as in DetermineCableEndPositionOld, so range ends between 200 and pos +
                // 200.
                if (biggestPeak.positive && biggestPeak.area > 1000.0 && biggestPeak.peakX > endofTestLead)
                {
                    pos = biggestPeak.peakX;
                    searchDownBackwardForRootPoint(ref buffer, ref pos, true); // Wir finden den Punkt auf der linken Seite wo wir starten sollen.
                    cableEndPeak = biggestPeak.peakX;

                    // Wir suchen die Zeit wann die refernezlinie wieder gekreuzt wird.
                    searchForNextReversePoint(ref buffer, range + minDistance, DIR.forward, HILL.down, 3, 3, ref range);
                    if (buffer[range] > 20)
                        searchForNextReversePoint(ref buffer, range, DIR.forward, HILL.down, 3, 3, ref range);

                    if (range > pos + 200)
                        range = pos + 200;
                    if (range < 200)
                        range = 200;

                    return CableEnd.Open;
                }
            }

            return CableEnd.NoCable;
        }
        /// <summary>
        /// Always 30.
        /// </summary>
        public Int32 DetermineStartImpulse()
        {
            return 30;
        }

        /// <summary>
        /// Reports ToHigh at the first sample outside ±90 when checking for display, or outside
        /// ±126 otherwise, and Ok if none is found.
        /// </summary>
        public GainCheck CheckGain(int start, int width, bool finalForDisplay)
        {
            // width is compared with the index itself, so the scan covers start through width - 1
            // rather than width samples after start.
            for (int i = start; i < buffer.Length && i < width; i++)
 	        {
		        if(finalForDisplay)
		        {
			        if(buffer[i]<-90 || 90<buffer[i]){
				        return GainCheck.ToHigh;
                }
                        
                }
                else
                {
			        if(buffer[i]<-126 || 126<buffer[i]){
				        return GainCheck.ToHigh;
                    }
		        }
	        }
            return GainCheck.Ok;
        }

        /// <summary>
        /// Repeats the transformer search after any saturated part of the trace and merges the
        /// result with foundTfs. It returns foundTfs unchanged when fewer than 50 samples remain
        /// between the last saturated sample and cableend. Otherwise it returns foundTfs followed
        /// by the new transformers that do not lie within 19 samples of an existing one.
        /// </summary>
        public Transformer[] SearchTransformer(int start, int zeroPos, int cableend, Transformer[] foundTfs, int ignoreAtBeginning)
        {
            //Setzt den start, wenn Das Gain viel zu hoch ist.
            int startTmp=start;
            // startTmp becomes the last sample outside ±126 before cableend, or stays at start.
            // Example: saturation up to 120 with cableend 400 gives startTmp 120.
            for (int i = start; i < buffer.Length && i < cableend; i++)
            {
                if (buffer[i] < -126 || 126 < buffer[i])
                {
                    startTmp = i;
                }
            }
            // Requiring at least 50 samples also keeps cableend - 10 after startTmp, so the inner
            // search does not return null.
            if (cableend - startTmp < 50)
            {
                return foundTfs;
            }
            Transformer[] res = SearchTransformer(startTmp, zeroPos, cableend, ignoreAtBeginning);

            List<Transformer> retList = new List<Transformer>();
            for (int i = 0; i < res.Count(); i++)
            {
                Transformer l_tf = res[i];
                bool insert = false;

                for (int j = 0; j < foundTfs.Count(); j++)
                {
                    Transformer e_tf = foundTfs[j];
                    // A new position strictly within 20 of an existing one (a difference of
                    // -19..19) counts as already found.
                    if (l_tf.position > e_tf.position - 20 && l_tf.position < e_tf.position + 20)
                    {
                        insert = true;
                        break;
                    }
                }
                if (!insert)
                {
                    retList.Add(l_tf);
                }
            }
            // Inserting each existing transformer at index 0 places them ahead of the new ones in
            // reverse order: [A, B] becomes [B, A, new...].
            for (int i = 0; i < foundTfs.Count(); i++)
            {
                retList.Insert(0, foundTfs[i]);                
            }

            return retList.ToArray();
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public Boolean SecondTransformerSearchRequired()
        {
            return true;
        }

        
    }
}
