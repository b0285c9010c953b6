/*
 * Chooses the pulse width and gain for each next capture of a full trace series. For each pulse
 * width in try order, nextPulseAndGain first narrows the gain with a halving-step search driven by
 * the analyzer's gain check on the previous trace, then walks a list of neighbouring gains. When
 * that list is used up, a new round starts on the next pulse width. Once every pulse width has had
 * its round, or when the mode fixes the gain, it switches for good to a leftover phase that fills
 * the largest untraced gain gaps, or simply steps the fixed settings for SINGLE and FULL_PULSE.
 * alreadyTraced is shared by all phases and records each gain handed out per pulse width position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static etray_core.Util;
using System.Diagnostics;

namespace etray_core
{
    public class FullTraceOvermodulationFirst : IFullTraceStrategy
    {
        /// <summary>
        /// Number of gains tried on each side of the gain the search settles on. Near the ends of
        /// the range the window is shifted, so about twice this many neighbours are still listed.
        /// </summary>
        private const byte NEAR_GAIN_REACH = 5;

        private FullTraceArgs ftArgs;
        private etray_analyze.IAnalyzer analyzer;

        private byte gainCount;
        private bool onlyUseFtArgsGain;
        private bool newRound = true; // wegen gain = gaincount >> 1 am Anfang

        /// <summary>
        /// Pulse width indices in the order they are tried. pulsePtr is a position in this array,
        /// and that position, not the pulse width index, is the first index of alreadyTraced.
        /// </summary>
        private byte[] pulsewidthIndicesToTry;
        private byte pulsePtr;

        private byte gain;
        /// <summary>
        /// Step that nextGain adds to or subtracts from gain. It starts at about a quarter of
        /// gainCount and is halved, rounding up, after each correction.
        /// </summary>
        private byte gainStepWidth;
        private bool gainFound = false;

        /// <summary>
        /// Cleared once in nextPulseAndGain and never set again, so from then on every call goes to
        /// nextPulseAndGainLeftovers.
        /// </summary>
        private bool byStrategy = true;

        private List<byte> nearGains;

        private bool[,] alreadyTraced;

        public FullTraceOvermodulationFirst(FullTraceArgs ftArgs)
        {
            Const.CaptureBoardType pulsework = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            AbstractGain gainWork = GainFactory.createGain(pulsework);
            this.ftArgs = ftArgs;
            this.analyzer = etray_analyze.AnalyzerFactory.newAnalyzer();
            // Only the FULL_GAIN modes search over gains. Other modes get a single gain slot and
            // take ftArgs.Gain through the leftover path.
            if (ftArgs.Mode == FullTraceArgs.CaptureMode.FULL_GAIN ||
                ftArgs.Mode == FullTraceArgs.CaptureMode.FULL_GAIN_PULSE)
            {
                this.gainCount = gainWork.MaxIndex;
            }
            else
            {
                this.gainCount = 1;
                this.onlyUseFtArgsGain = true;
            }
            this.pulsewidthIndicesToTry = null;
            if (ftArgs.Mode == FullTraceArgs.CaptureMode.FULL_PULSE ||
                ftArgs.Mode == FullTraceArgs.CaptureMode.FULL_GAIN_PULSE)
            {
                Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                AbstractPulsewidth pulsewidthWork = PulsewidthFactory.createPulsewidth(captureBoardType);
                // create array with count of pulsewidth elements
                this.pulsewidthIndicesToTry = new byte[pulsewidthWork.Count];
                // fill array with element indices of all possible pulsewidths
                for (byte i = 0; i < pulsewidthWork.Count; ++i)
                {
                    this.pulsewidthIndicesToTry[i] = i;
                }
                // change combination of pulsewidth element indices to try to check 2nd element first
                // and get 1st after all other possible pulsewidths were tried.
                this.pulsewidthIndicesToTry[0] = 1;
                this.pulsewidthIndicesToTry[1] = 0;
            }
            else
            {
                // Without pulse width sweeping only the requested index is tried, so alreadyTraced
                // has a single row.
                this.pulsewidthIndicesToTry = new byte[] { ftArgs.PulsewidthIndex };
            }
            this.pulsePtr = 0;
            // Example: a gainCount of 32 starts at gain 16 with step (32+1)>>2 = 8.
            this.gain = (byte)(gainCount >> 1); // half of max gain for start
            this.gainStepWidth = (byte)((gainCount + 1) >> 2);

            alreadyTraced = new bool[pulsewidthIndicesToTry.Length,gainCount];
            for (byte pw = 0; pw < pulsewidthIndicesToTry.Length; ++pw)
            {
                for (byte tr = 0; tr < gainCount; ++tr)
                {
                    alreadyTraced[pw, tr] = false;
                }
            }
        }

        public byte NumberOfPulsewidths()
        {
            return (byte)pulsewidthIndicesToTry.Length;
        }

        public byte NumberOfGains()
        {
            return gainCount;
        }

        public int getNumberOfImportantTraces()
        {
            // A fixed 13 traces per pulse width is reported, whatever gainCount is.
            return NumberOfPulsewidths() * 13;
        }

        private byte nextGain(TraceData previousTrace)
        {
            int[] trace;
            Const.CaptureBoardType pulsework;
            AbstractPulsewidth pulsewidthWork;
            int thrs_t2den; // threshold of time between initial discharge +
                                        // after pulse pulse gass from measurement-system
                                        // and first trace reflexion point = (thrs_t2den / 100)
            int max;
            etray_analyze.GainCheck ok;

            // The first call of each round returns the start gain without looking at
            // previousTrace. nextNearGain sets newRound again when a round ends.
            if(this.newRound)
            {
                this.newRound = false;
                return this.gain;
            }

            // get new gain by correcting old gain
            trace = previousTrace.asNormalizedAnalyzeArrayTrimed();
            this.analyzer.SetTrace(trace);

            pulsework = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            pulsewidthWork = PulsewidthFactory.createPulsewidth(pulsework);
            pulsewidthWork.Index = this.pulsewidthIndicesToTry[this.pulsePtr];

            // Integer arithmetic: a pulse width value of 100 gives 200/10 + 30 = 50. The whole
            // trimmed trace length is passed as the upper bound.
            thrs_t2den = (((2 * pulsewidthWork.Value) / 10)) + 30;
            max = trace.Length;

            ok = analyzer.CheckGain(thrs_t2den,max,false);
            // GainCheck.ToHigh raises the gain by the current step; any other result lowers it.
            if (ok == etray_analyze.GainCheck.ToHigh)
            {
                this.gain += this.gainStepWidth;
            }
            else
            {
                this.gain -= this.gainStepWidth;
            }

            // For gainCount 32 the steps are 8, 4, 2 and 1. The correction made with step 1 ends
            // the search, sets gainFound and restores the step to 8, so a round has one start
            // capture and four corrections.
            if (this.gainStepWidth <= 1)
            {
                this.gainStepWidth = (byte)((gainCount + 1) >> 2);
                this.gainFound = true;
            }
            else
            {
                this.gainStepWidth = (byte)((this.gainStepWidth + 1) >> 1);
            }

            return this.gain;
        }

        private byte nextNearGain()
        {
            if (this.nearGains == null)
            {
                this.nearGains = new List<byte>();
                // Builds the neighbour list once per round and leaves out the found gain. With
                // gainCount 32: gain 16 gives 11–15 and 17–21; gain 29 (at least 26) gives 20–28
                // and 30–31; gain 3 (below 5) gives 0–2 and 4–10.
                if (this.gain >= (byte)(gainCount - 1 - NEAR_GAIN_REACH))
                {
                    for (byte i = (byte)(gainCount - 2 - 2 * NEAR_GAIN_REACH); i < this.gain; ++i)
                    {
                        this.nearGains.Add(i);
                    }
                    for (byte j = (byte)(this.gain + 1); j < gainCount; ++j)
                    {
                        this.nearGains.Add(j);
                    }
                }
                else if (this.gain < NEAR_GAIN_REACH)
                {
                    for (byte i = 0; i < this.gain; ++i)
                    {
                        this.nearGains.Add(i);
                    }
                    for (byte j = (byte)(this.gain + 1); j <= 2 * NEAR_GAIN_REACH; ++j)
                    {
                        this.nearGains.Add(j);
                    }
                }
                else
                {
                    for (byte i = (byte)(this.gain - NEAR_GAIN_REACH); i < this.gain; ++i)
                    {
                        this.nearGains.Add(i);
                    }
                    for (byte j = (byte)(this.gain + 1); j < (byte)(this.gain + 1 + NEAR_GAIN_REACH); ++j)
                    {
                        this.nearGains.Add(j);
                    }
                }
            }

            // An empty list ends the round. The search state goes back to the middle gain, and
            // newRound makes nextPulseAndGain move on to the next pulse width.
            if (this.nearGains.Count == 0)
            {
                this.gainFound = false;
                this.nearGains = null;
                this.gain = (byte)(this.gainCount >> 1);
                this.newRound = true;
                return this.gain;
            }

            byte ret;
            // Entries already traced at this pulse width position are skipped, but the last
            // remaining entry is returned regardless.
            do
            {
                ret = this.nearGains.First();
                this.nearGains.RemoveAt(0);
            } while (this.nearGains.Count > 0 && alreadyTraced[this.pulsePtr, ret]);

            // Taking the last entry also ends the round, so the next call restarts the search on
            // the next pulse width.
            if (this.nearGains.Count == 0)
            {
                this.gainFound = false;
                this.nearGains = null;
                this.gain = (byte)(this.gainCount >> 1);
                this.newRound = true;
            }
            return ret;
        }

        public bool nextPulseAndGain(TraceData previousTrace, out byte newPulsewidthIndex, out byte newGainIndex)
        {
            newPulsewidthIndex = 0;
            newGainIndex = 0;
            // The search phase ends when every pulse width position has had its round, or at once
            // when the mode fixes the gain. bestValuesCaptured is then set on the Calibration
            // instance's FtInfo.
            if (this.pulsePtr >= NumberOfPulsewidths() || this.onlyUseFtArgsGain)
            {
                this.byStrategy = false;
                Calibration.getInstance().FtInfo.bestValuesCaptured = true;
                // reset unless FULL_PULSE, which uses one gain only
                if (this.pulsePtr >= NumberOfPulsewidths() && ftArgs.Mode != FullTraceArgs.CaptureMode.FULL_PULSE)
                {
                    // Rewinding lets the leftover scan start at the first position. FULL_PULSE
                    // keeps pulsePtr because its leftover branch steps it and stops at the end.
                    this.pulsePtr = 0;
                }
            }
            if (this.byStrategy)
            {
                // set pulsewidth for next capture
                newPulsewidthIndex = this.pulsewidthIndicesToTry[this.pulsePtr];

                // find next gain
                if (this.gainFound)
                {
                    newGainIndex = nextNearGain();
                }
                else
                {
                    // correct gain
                    newGainIndex = nextGain(previousTrace);
                }

                // The gain is marked before the possible pulsePtr increment, so it is recorded
                // under the position it was captured with.
                this.alreadyTraced[this.pulsePtr, newGainIndex] = true;

                if (newRound)
                {
                    // next pulsewidth
                    this.pulsePtr++;
                }
                return true;
            }
            else
            {
                return nextPulseAndGainLeftovers(out newPulsewidthIndex, out newGainIndex);
            }
        }

        private byte countNumberOfUntracedGainsInARow(byte pulsePtr, byte startGain)
        {
            byte count = 0;
            for (byte i = startGain; i < gainCount && !this.alreadyTraced[pulsePtr, i]; ++i)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Returns gainCount when no untraced gain lies at or after startGain, and the caller
        /// treats that as the end of the scan.
        /// </summary>
        private byte findNextUntracedGain(byte pulsePtr, byte startGain)
        {
            byte gain = startGain;
            for (; gain < this.gainCount && this.alreadyTraced[pulsePtr, gain]; ++gain) { }
            return gain;
        }

        private bool nextPulseAndGainLeftovers(out byte newPulsewidthIndex, out byte newGain)
        {
            // SINGLE hands out ftArgs.Gain at the one pulse width exactly once. The first call
            // returns true and marks slot [0,0]; later calls return false.
            if (this.ftArgs.Mode == FullTraceArgs.CaptureMode.SINGLE)
            {
                newPulsewidthIndex = this.pulsewidthIndicesToTry[0];
                newGain = this.ftArgs.Gain;
                bool ret = !this.alreadyTraced[0, 0];
                this.alreadyTraced[0, 0] = true;
                return ret;
            }
            else if (this.ftArgs.Mode == FullTraceArgs.CaptureMode.FULL_PULSE)
            {
                // FULL_PULSE steps through every pulse width in try order with ftArgs.Gain. It
                // returns true for each one and false once pulsePtr has passed the last.
                if (this.pulsePtr >= this.pulsewidthIndicesToTry.Length)
                {
                    newPulsewidthIndex = 0;
                    newGain = this.ftArgs.Gain;
                    return false;
                }
                newPulsewidthIndex = this.pulsewidthIndicesToTry[this.pulsePtr++];
                newGain = this.ftArgs.Gain;
                return this.pulsePtr <= this.pulsewidthIndicesToTry.Length;
            }

            newPulsewidthIndex = 0;
            newGain = 0;
            this.gainFound = false;

            byte numPulseWidthsLeft = NumberOfPulsewidths();

            // FULL_GAIN and FULL_GAIN_PULSE visit pulse width positions round robin from pulsePtr
            // until one still has an untraced gain. numPulseWidthsLeft counts the positions that
            // came up empty, so the result is false only when a full cycle finds every position
            // fully traced.
            while (!this.gainFound && numPulseWidthsLeft > 0)
            {
                Debug.WriteLine("while (!" + this.gainFound + " && " + numPulseWidthsLeft + " > 0)");
                newPulsewidthIndex = this.pulsewidthIndicesToTry[this.pulsePtr];
                this.gain = 0;

                byte untracedGainsStart = 0;
                byte bestCount = 0;
                byte missingCount = 0;

                while (untracedGainsStart < this.gainCount)
                {
                    Debug.WriteLine("while (" + untracedGainsStart + " < " + this.gainCount);
                    // Resumes after the run just measured, so each run of untraced gains is
                    // counted once.
                    untracedGainsStart = findNextUntracedGain(this.pulsePtr, (byte)(untracedGainsStart + missingCount));
                    if (untracedGainsStart < this.gainCount)
                    {
                        missingCount = countNumberOfUntracedGainsInARow(this.pulsePtr, untracedGainsStart);
                        Debug.WriteLine("untracedGainsStart: " + untracedGainsStart + "missingCount: " + missingCount);
                        // The strict comparison keeps the earliest of equally long runs.
                        if (missingCount > bestCount)
                        {
                            numPulseWidthsLeft = NumberOfPulsewidths();
                            this.gainFound = true;
                            bestCount = missingCount;
                            this.gain = untracedGainsStart;
                        }
                    }
                }
                if (!this.gainFound)
                {
                    numPulseWidthsLeft--;
                }
                else
                {
                    // The middle of the longest run is captured, e.g. an untraced run 22–31 (count
                    // 10) gives 22 + 5 = 27.
                    newGain = (byte)(this.gain + (bestCount / 2));
                    this.alreadyTraced[this.pulsePtr, newGain] = true;
                }
                // pulsePtr advances after every visited position, hit or not, so the next call
                // starts at the following pulse width.
                this.pulsePtr = (byte)((this.pulsePtr + 1) % this.pulsewidthIndicesToTry.Length);
            }

            return numPulseWidthsLeft > 0;
        }
    }
}
