/*
 * Runs four kinds of TDR measurement job on background threads: a full calibration that finds the
 * cable end while retuning gain and range, a gain-only calibration, a transformer search, and a
 * full capture of every pulse-width and gain combination. Each public start method refuses to run
 * while its job's running flag is set, resets that job's state and starts a worker thread. The
 * worker sets the running flag, works, catches both the internal abort exception and any other
 * exception, and finally writes a finished flag that callers poll. Each hardware capture sets
 * CAPTURE_STATE to waiting and polls until processCanMessage records the arriving signal.
 * PleaseStop sets one stop flag, shared by all jobs, that the workers check between steps.
 */
namespace etray_core
{
    using etray_analyze;
    using etray_core.Capture;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Used as a process-wide instance from getInstance; job progress and results are read by other
    /// threads through the volatile public fields and the state query methods.
    /// </summary>
    internal class Calibration
    {
        /// <summary>
        /// Signature of MessageCallback, which receives progress text such as gain values or saving
        /// counts from the worker thread.
        /// </summary>
        public delegate void MessageHandler(string message);

        /// <summary>
        /// Thrown inside the workers when stopCalibrationThread is seen. Every worker catches it
        /// without recording an error result, so a stopped job only shows up as finished with no
        /// new result.
        /// </summary>
        public class ThreadAborteException : Exception
        {
            public ThreadAborteException()
            {
            }
        }

        /// <summary>
        /// Gain setting shared by both gain searches and reported in their results; its Index is
        /// changed in place by calibrateGainNew and calibrateGain, so it keeps the last tuned value
        /// between jobs.
        /// </summary>
        private AbstractGain _gain = GainFactory.createGain(SettingsSingleton.getInstance().UnitSettings.CaptureBoardType);
        private GainResult cgResult;
        private FullTraceResult ftResult;
        private HardwareController hw;
        /// <summary>
        /// Guards CAPTURE_STATE, the handshake between a capture request and the arrival of its
        /// trace: 0 idle, 1 waiting for a result, 2 result received.
        /// </summary>
        private static readonly object captureState_Lock = new object();
        /// <summary>
        /// Value 2 does not share a bit with the waiting value 1, so the bit test in
        /// requestedTraceRecieved is true only after processCanMessage has stored it.
        /// </summary>
        private static int CAPTURE_RESULT_RECEIVED = 2;
        private static int CAPTURE_STATE = 0;
        private static int CAPTURE_WAITING_FOR_RESULT = 1;
        /// <summary>
        /// Error and success codes written into the ErrorNr of the result objects; codes are
        /// separate per job and several jobs share the values 0 and 10.
        /// </summary>
        public static int CALIBRATION_ERROR_UNKNOWN = 10;
        /// <summary>
        /// CALIBRATION_STATE holds one of 0x10 running, 0x20 finished or 0x40 awaiting
        /// confirmation. Writers replace the whole value rather than OR-ing bits in, so at most one
        /// of them is set at a time.
        /// </summary>
        private static int CALIBRATION_FINISHED = 0x20;
        public static int CALIBRATION_GAIN_ERROR_UNKNOWN = 10;
        public static int CALIBRATION_GAIN_OK = 0;
        private static int CALIBRATION_RUNNING = 0x10;
        private static int CALIBRATION_STATE = 0;
        public static int CALIBRATION_OK = 0;
        private static int CALIBRATION_CONFIRMATION = 0x40;
        private static readonly object calibrationResult_Lock = new object();
        private static readonly object calibrationState_Lock = new object();
        /// <summary>
        /// Sample position that the step-by-step calibration exposes to the display: xPos after a
        /// significant-range step and sigRange after a cable-end step; reset to 0 at calibration
        /// start.
        /// </summary>
        public static volatile int cursor = 0;
        /// <summary>
        /// Holds the two info lines and the range in samples shown while a step-by-step calibration
        /// waits for confirmation; replaced at each calibration start.
        /// </summary>
        public Intermediate interm;
        private static Calibration _instance = null;
        /// <summary>
        /// One flag for all jobs: PleaseStop sets it, start methods and workers clear it, and every
        /// wait loop and step boundary checks it and throws ThreadAborteException.
        /// </summary>
        private volatile bool stopCalibrationThread;
        private TransformerSearchResult tfsResult;
        /// <summary>
        /// Source of the most recently captured trace; every analysis step clones its data after a
        /// capture has been awaited.
        /// </summary>
        protected etray_core.Capture.ITraceDataSource traceDataSource;
        private etray_analyze.IAnalyzer analyze;
        /// <summary>
        /// Copied from calStart; when true, processCalibrationNew pauses after each step in
        /// waitForConfirmation.
        /// </summary>
        private bool confirmEverySingleStep;
        /// <summary>
        /// Hand-off fields between the caller and the worker threads: *Args are read at job start
        /// (CalArgs is dereferenced without a null check), while CalResult, GainResult, TfsResult
        /// and FtInfo are written by the workers.
        /// </summary>
        public volatile CalibrationArgs CalArgs;
        public volatile CalibrationResult CalResult;
        public volatile GainResult GainResult;
        public volatile TransformerSearchResult TfsResult;
        public volatile TransformerSearchArgs TfsArgs;
        public volatile GainSearchArgs GsArgs;
        public volatile FullTraceArgs FtArgs;
        public volatile FullTraceInfo FtInfo;
        public static int FULLTRACE_OK = 0;
        public static int FULLTRACE_ERROR_UNKNOWN = 10;
        /// <summary>
        /// Full-trace flags use their own state variable and lock, so their values do not interact
        /// with the calibration or transformer-search flags.
        /// </summary>
        private static int FULL_TRACE_FINISHED = 0x200;
        private static int FULL_TRACE_RUNNING = 0x100;
        private static int FULL_TRACE_STATE = 0;
        private static readonly object fullTrace_Lock = new object();
        private IFullTraceStrategy fullTraceStrategy;
        private static readonly object fullTraceResult_Lock = new object();
        private static readonly object gainSearchResult_Lock = new object();
        private static readonly object transformerSearchState_Lock = new object();
        private static readonly object transformerSearchResult_Lock = new object();
        /// <summary>
        /// Range shared by the calibration and transformer search. processCalibrationNew replaces
        /// it with a fresh instance at start and changes its trace time while searching;
        /// searchTransformers changes its trace time in place.
        /// </summary>
        protected static volatile AbstractRange _range = RangeFactory.createRange(SettingsSingleton.getInstance().UnitSettings.CaptureBoardType, SettingsSingleton.getInstance().UnitSettings.ExtendedRange, Memory.getInstance().IsIceMode);
        private static int TRANSFORMER_SEARCH_FINISHED = 0x200;
        private static int TRANSFORMER_SEARCH_RUNNING = 0x100;
        private static int TRANSFORMER_SEARCH_STATE = 0;
        public static int TRANSFORMER_SEARCH_OK = 0;
        public static int TRANSFORMER_SEARCH_ERROR_UNKNOWN = 10;

        /// <summary>
        /// Exposes the sample count per trace of the shared range, so after a calibration it
        /// reflects the last trace time the calibration requested.
        /// </summary>
        public static int Range
        {
            get
            {
                return _range.SamplesPerTrace;
            }
        }

        /// <summary>
        /// Writing the running value replaces the confirmation value, which ends the 100 ms polling
        /// loop in waitForConfirmation on its next pass.
        /// </summary>
        public void calConfirm()
        {
            this.updateCalibrationState(CALIBRATION_RUNNING);
        }

        /// <summary>
        /// True only after a worker has written CALIBRATION_FINISHED and no run has since set the
        /// running value; the workers write 0 and then the finished value at their end.
        /// </summary>
        public bool calFinished()
        {
            bool flag;
            lock (calibrationState_Lock)
            {
                flag = ((CALIBRATION_STATE & CALIBRATION_RUNNING) == 0) && ((CALIBRATION_STATE & CALIBRATION_FINISHED) == CALIBRATION_FINISHED);
            }
            return flag;
        }

        /// <summary>
        /// Tests the same shared calibration state as calFinished, so it also becomes true when
        /// processCalibrationNew finishes, not only the gain calibration.
        /// </summary>
        public bool calGainFinished()
        {
            bool flag;
            lock (calibrationState_Lock)
            {
                flag = ((CALIBRATION_STATE & CALIBRATION_RUNNING) == 0) && ((CALIBRATION_STATE & CALIBRATION_FINISHED) == CALIBRATION_FINISHED);
            }
            return flag;
        }

        /// <summary>
        /// While a step-by-step calibration waits for confirmation the state holds only the
        /// confirmation value, so this returns false during that pause.
        /// </summary>
        public bool calGainRunning()
        {
            bool flag;
            lock (calibrationState_Lock)
            {
                flag = (CALIBRATION_STATE & CALIBRATION_RUNNING) == CALIBRATION_RUNNING;
            }
            return flag;
        }

        /// <summary>
        /// Rejects a second start while the running value is set, then clears the stop flag, resets
        /// the calibration state and TfsResult, and runs processCalibrationGain on a new thread.
        /// The running value is set by the worker itself, not here.
        /// </summary>
        public void calGainStart()
        {
            if (this.calGainRunning())
            {
                throw new Exception("Can't start calibration! Currently a calibration is running!");
            }
            this.stopCalibrationThread = false;
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = 0;
            }
            this.tfsReset();
            Thread thread = new Thread(new ThreadStart(this.processCalibrationGain));
            thread.Start();
        }

        public bool calRunning()
        {
            bool flag;
            lock (calibrationState_Lock)
            {
                flag = (CALIBRATION_STATE & CALIBRATION_RUNNING) == CALIBRATION_RUNNING;
            }
            return flag;
        }

        /// <summary>
        /// Stores the step-by-step choice before starting the worker so processCalibrationNew reads
        /// the value for this run; otherwise follows the same reset steps as calGainStart.
        /// </summary>
        public void calStart(bool confirmEverySingleStep)
        {
            if (this.calRunning())
            {
                throw new Exception("Can't start calibration! Currently a calibration is running!");
            }
            this.confirmEverySingleStep = confirmEverySingleStep;
            this.stopCalibrationThread = false;
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = 0;
            }
            this.tfsReset();
            Thread thread = new Thread(new ThreadStart(this.processCalibrationNew));
            thread.Start();
        }

        /// <summary>
        /// Callers poll this to know when to show interm and call calConfirm.
        /// </summary>
        public bool calWaitForConfirmation()
        {
            bool flag;
            lock (calibrationState_Lock)
            {
                flag = (CALIBRATION_STATE & CALIBRATION_CONFIRMATION) == CALIBRATION_CONFIRMATION;
            }
            return flag;
        }

        /// <summary>
        /// Starts searchTransformers on a new thread after clearing the stop flag and the
        /// transformer-search state; TfsResult is left as it is until the worker overwrites it.
        /// </summary>
        public void tfsStart()
        {
            if (this.tfsRunning())
            {
                throw new Exception("Can't start transformer search! Currently a transfomer search is running!");
            }
            this.stopCalibrationThread = false;
            lock (transformerSearchState_Lock)
            {
                TRANSFORMER_SEARCH_STATE = 0;
            }
            Thread thread = new Thread(new ThreadStart(this.searchTransformers));
            thread.Start();
        }

        public bool tfsRunning()
        {
            bool flag;
            lock (transformerSearchState_Lock)
            {
                flag = (TRANSFORMER_SEARCH_STATE & TRANSFORMER_SEARCH_RUNNING) == TRANSFORMER_SEARCH_RUNNING;
            }
            return flag;
        }

        /// <summary>
        /// Set at the end of searchTransformers whether it succeeded, failed or was stopped; read
        /// TfsResult to tell these apart, which stays unchanged on a stop.
        /// </summary>
        public bool tfsFinished()
        {
            bool flag;
            lock (transformerSearchState_Lock)
            {
                flag = (TRANSFORMER_SEARCH_STATE & TRANSFORMER_SEARCH_FINISHED) == TRANSFORMER_SEARCH_FINISHED;
            }
            return flag;
        }

        /// <summary>
        /// Clearing TfsResult lets a caller distinguish a new result from one left by an earlier
        /// search; the calibration start methods also call this.
        /// </summary>
        public void tfsReset()
        {
            lock (transformerSearchState_Lock)
            {
                this.TfsResult = null;
            }
        }

        /// <summary>
        /// Becomes true when fullTrace has closed its writer and written the finished value.
        /// </summary>
        public bool ftFinished()
        {
            bool flag;
            lock (fullTrace_Lock)
            {
                flag = (FULL_TRACE_STATE & FULL_TRACE_FINISHED) == FULL_TRACE_FINISHED;
            }
            return flag;
        }

        public bool ftRunning()
        {
            bool flag;
            lock (fullTrace_Lock)
            {
                flag = (FULL_TRACE_STATE & FULL_TRACE_RUNNING) == FULL_TRACE_RUNNING;
            }
            return flag;
        }

        /// <summary>
        /// Unlike the other start methods this sets the running value before starting the thread,
        /// so ftRunning is true as soon as this returns.
        /// </summary>
        public void ftStart()
        {
            if (this.ftRunning())
            {
                throw new Exception("Can't start full capturing! Currently a full capturing is running!");
            }
            this.stopCalibrationThread = false;
            lock (fullTrace_Lock)
            {
                FULL_TRACE_STATE = FULL_TRACE_RUNNING;
            }
            Thread fullTraceThread = new Thread(new ThreadStart(this.fullTrace));
            fullTraceThread.Start();
        }

        /// <summary>
        /// Creates the instance lazily on first call; init must run before any job because it
        /// provides the hardware controller and trace source used by every capture.
        /// </summary>
        public static Calibration getInstance()
        {
            if (_instance == null)
            {
                _instance = new Calibration();
                _instance.init();
            }
            return _instance;
        }

        private void init()
        {
            this.hw = HardwareControllerSingleton.getInstance();
            this.traceDataSource = TraceDataFactory.createTraceDataSource();
        }

        /// <summary>
        /// Only requests a stop: the worker notices it at its next check, at the latest within one
        /// 100 ms sleep of a capture wait, and clears the flag again at its end.
        /// </summary>
        public void PleaseStop()
        {
            this.stopCalibrationThread = true;
        }

        /// <summary>
        /// Receives incoming board signals. Only an SI_TDR_SYNCBUF signal that arrives while a
        /// capture is awaited marks the result received; any other signal, or one outside a wait,
        /// leaves CAPTURE_STATE unchanged.
        /// </summary>
        public void processCanMessage(IOBoard.Signal signal)
        {
            if (signal.SignalTyp != Const.Signal.SI_TDR_SYNCBUF)
            {
                return;
            }
            else if ((CAPTURE_STATE & CAPTURE_WAITING_FOR_RESULT) != CAPTURE_WAITING_FOR_RESULT)
            {
                return;
            }
            lock (captureState_Lock)
            {
                CAPTURE_STATE = CAPTURE_RESULT_RECEIVED;
            }
        }


        /// <summary>
        /// Tunes the gain on a fresh capture and hands the resulting trace to the analyzer to list
        /// transformer positions. The list goes to TfsResult sorted, or an error result goes there
        /// when an exception occurs.
        /// </summary>
        private void searchTransformers()
        {
            try
            {
                // Clears any stop request that arrived between tfsStart and the start of this
                // thread.
                this.stopCalibrationThread = false;
                this.updateTransformerSearchState(TRANSFORMER_SEARCH_RUNNING);
                IAnalyzer analyze = AnalyzerFactory.newAnalyzer();
                TransformerSearchArgs tsArgs = TfsArgs;
                // Without caller arguments the search uses default arguments with the default
                // sensibility.
                if (tsArgs == null)
                {
                    tsArgs = new TransformerSearchArgs();
                        tsArgs.SearchSensibility = Const.TransformerSensibility_Default;
                }
                AbstractRange range = Memory.getInstance().CurrentRange;
                // A current trace time above 81.92 µs is kept; otherwise the trace time is
                // tsArgs.Range samples times the minimum sample period, e.g. 2000 samples at 0.01
                // µs gives 20 µs.
                if (range.TraceTimeUSec > 81.92)
                {
                    _range.requestTraceTimeUSec(range.TraceTimeUSec);
                }
                else
                {
                    _range.requestTraceTimeUSec(Convert.ToDouble(tsArgs.Range * _range.MIN_SAMPLE_PERIOD_USEC));
                }
                Const.CaptureBoardType capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                AbstractPulsewidth pulsewidth = PulsewidthFactory.createPulsewidth(capBoardType);
                PulsewidthRangeMediator med = new PulsewidthRangeMediator(pulsewidth, _range, capBoardType);
                // The pulse width is chosen to suit the range just requested, so the range must be
                // set first.
                med.setRecommendedPulsewidthForRange();
                // Integer arithmetic: with EndStartImpulse 100 and a pulse width Value of 50, end
                // is 100 + 200 / 10 = 120; this sample position is the start of the gain check
                // window.
                int end = (tsArgs.EndStartImpulse) + (4 * pulsewidth.Value / 10);
                RangeVisitor visitor = new RangeVisitor(Const.TdrBufferSize);
                // The visitor reads the decimation Step that maps the range onto a buffer of
                // Const.TdrBufferSize samples; all analyzer indices below are divided by it.
                _range.accept(visitor);
                int start = end;

                // Tunes the gain with repeated captures; its last capture is the trace that the
                // search below analyses.
                calibrateGainNew(visitor, start, _range, pulsewidth, false);

                int Cablend = tsArgs.CableEnd;
                TransformerSearchResult result = new TransformerSearchResult();
                result.ErrorNr = TRANSFORMER_SEARCH_OK;
                result.Transformers = null;
                // 50 feet converted into a buffer index and divided by Step, so the analyzer gets
                // it in decimated-trace units like the other indices.
                int delayIdx = Convert.ToInt32(Util.FeetIntoBufferIdx(50)) / visitor.Step;
                analyze.SetTrace(traceDataSource.CloneTraceData().asNormalizedAnalyzeArrayTrimed());

                // Developer-level users get the analyzed buffer saved to disk for inspection.
                if(SettingsSingleton.getInstance().LoggedInUser >= Settings.LoggedInUserType.DEVELOPER)
                {
                    Util.saveTraceForDebug(this.analyze.getBuffer(), "SearchTransformer_");
                }

                result.Transformers = analyze.SearchTransformer((tsArgs.EndStartImpulse) / visitor.Step, (tsArgs.ZeroPoint) / visitor.Step, Cablend, delayIdx);
                // Analyzer positions are in decimated units; multiplying by Step turns them back
                // into sample positions before sorting with TransformerSorter.
                if (result.Transformers != null)
                {
                    var list = new List<Transformer>();
                    foreach (Transformer tr in result.Transformers)
                    {
                        Transformer trans = tr;
                        trans.position *= visitor.Step;
                        list.Add(trans);
                    }
                    list.Sort(new TransformerSorter());
                    result.Transformers = list.ToArray();
                }
                // Publishing only after the whole list is built means readers never see a partly
                // scaled array.
                TfsResult = result;
            }
            catch (Calibration.ThreadAborteException)
            {
            }
            catch (Exception ex)
            {
                TraceMonitor.LogException(ex);
                // Failure result is stored both in the private field and in TfsResult, so pollers
                // see ErrorNr 10 rather than null.
                TransformerSearchResult transformerSearchResult1 = new TransformerSearchResult();
                transformerSearchResult1.ErrorNr = TRANSFORMER_SEARCH_ERROR_UNKNOWN;
                this.setTransformerSearchResult(transformerSearchResult1);
                TfsResult = transformerSearchResult1;
            }
            // Finishing steps run on success, failure and stop alike; they also reset the shared
            // calibration state and clear the stop flag so the next job is not aborted at once.
            GC.Collect();
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = 0;
            }
            this.stopCalibrationThread = false;
            this.updateTransformerSearchState(TRANSFORMER_SEARCH_FINISHED);
        }

        private void setFullTraceStrategy(IFullTraceStrategy strategy)
        {
            this.fullTraceStrategy = strategy;
        }

        /// <summary>
        /// Lets the current strategy pick the next pulse-width and gain indices from the previous
        /// trace (null for the first call); a false return ends the full capture loop.
        /// </summary>
        private bool nextPulseAndGain(Util.TraceData lastTrace, out byte newPulsewidthIndex, out byte newGainIndex)
        {
            return this.fullTraceStrategy.nextPulseAndGain(lastTrace, out newPulsewidthIndex, out newGainIndex);
        }

        /// <summary>
        /// Captures one trace per pulse-width and gain combination chosen by the strategy and
        /// streams them to a TraceContainerWriter, then waits for the writer to finish saving.
        /// FtInfo carries progress while running and is set to null at the end.
        /// </summary>
        private void fullTrace()
        {
            TraceContainerWriter writer = null;

            TraceContainerWriter.TraceFlushedNotifier onTraceSaved = null;

            try
            {
                this.stopCalibrationThread = false;
                this.updateFullTraceState(FULL_TRACE_RUNNING);
                // The pause comes after the running value is set, so ftRunning already reports
                // true during it.
                Thread.Sleep(500);

                var traceContainer = new TraceContainer();
                FullTraceArgs arg = this.FtArgs;

                Const.CaptureBoardType capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                // Multishot boards get their own strategy and capture method; all other boards use
                // FullTraceOvermodulationFirst and chunked captures.
                if (Const.CaptureBoardType.MULTISHOT == capBoardType)
                {
                    Const.CaptureBoardType type = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                    this.setFullTraceStrategy(new MSFullTraceOvermodulationFirst(arg, type));
                }
                else
                {
                    this.setFullTraceStrategy(new FullTraceOvermodulationFirst(arg));
                }
                // The total is the full grid, e.g. 8 gains × 4 pulse widths = 32 traces;
                // numberOfImportantTraces comes separately from the strategy.
                this.FtInfo = new FullTraceInfo
                {
                    totalNumberOfTraces = this.fullTraceStrategy.NumberOfGains() * this.fullTraceStrategy.NumberOfPulsewidths()
                };
                this.FtInfo.numberOfImportantTraces = this.fullTraceStrategy.getNumberOfImportantTraces();
                this.FtInfo.currentTraceNumber = 0;

                writer = new TraceContainerWriter();
                // The writer calls this when it has flushed a trace, so currentTraceNumber counts
                // saved traces, not captured ones.
                writer.TraceFlushed = onTraceSaved ??
                    (
                        onTraceSaved = () =>
                        {
                            this.FtInfo.currentTraceNumber++;
                        }
                    );

                Util.TraceData lastTrace = null;

                byte currentGain;
                byte currentPulsewidth;

                // The stop flag is checked before capturing, before handing the trace to the
                // writer and before continuing, so a stop never queues a trace after it is seen.
                while (this.nextPulseAndGain(lastTrace, out currentPulsewidth, out currentGain))
                {
                    if (this.stopCalibrationThread)
                    {
                        throw new ThreadAborteException();
                    }

                    var td = new Util.TraceData();
                    // Multishot traces are 8192 samples from one capture; other boards assemble
                    // 8000 samples from 2000-sample chunks.
                    if (Const.CaptureBoardType.MULTISHOT == capBoardType)
                    {
                        td = new Util.TraceData(8192);
                        this.sampleFullTraceMS(8192, td, currentGain, currentPulsewidth);

                    }
                    else
                    {
                        this.sampleFullTrace(8000, td, currentGain, currentPulsewidth);
                    }
                    // Indices are stored on the trace so the saved container records which
                    // settings produced it.
                    td.GainIndex = currentGain;
                    td.PulseWidthIndex = currentPulsewidth;
                    if (this.stopCalibrationThread)
                    {
                        throw new ThreadAborteException();
                    }
                    writer.addTrace(td);
                    updateMessage(String.Format("id {0}: p {1}, g {2}", new string(writer.Id), currentPulsewidth, currentGain));

                    if (this.stopCalibrationThread)
                    {
                        throw new ThreadAborteException();
                    }

                    lastTrace = td;
                }
            }
            catch (Calibration.ThreadAborteException)
            {
            }
            catch (Exception ex)
            {
                TraceMonitor.LogException(ex);
                FullTraceResult fullTraceResult1 = new FullTraceResult();
                fullTraceResult1.ErrorNr = FULLTRACE_ERROR_UNKNOWN;
                this.setFullTraceResult(fullTraceResult1);
            }

            try
            {
                // Waits for the writer to drain its queue, reporting every 100 ms how many traces
                // remain: total minus writer.Size().
                writer.RequestClose();
                while (writer.IsRunning())
                {

                    updateMessage("Saving " + (this.FtInfo.totalNumberOfTraces - writer.Size()) + " of " + this.FtInfo.totalNumberOfTraces);
                    Thread.Sleep(100);
                }
            }
            catch(Exception ex)
            {
                TraceMonitor.WriteExeption(ex);
            }

            GC.Collect();
            // FtInfo becomes null only after saving ends, so a reader must check for null before
            // reading progress.
            this.FtInfo = null;
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = 0;
            }
            this.stopCalibrationThread = false;
            this.updateFullTraceState(FULL_TRACE_FINISHED);
        }

        /// <summary>
        /// Replaces the whole state instead of adding a bit, e.g. writing running after
        /// confirmation leaves only running.
        /// </summary>
        private void updateCalibrationState(int flags)
        {
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = flags;
            }
        }

        private void updateTransformerSearchState(int flags)
        {
            lock (transformerSearchState_Lock)
            {
                TRANSFORMER_SEARCH_STATE = flags;
            }
        }

        private void updateFullTraceState(int flags)
        {
            lock (fullTrace_Lock)
            {
                FULL_TRACE_STATE = flags;
            }
        }


        /// <summary>
        /// Called on the worker thread; a null callback means messages are dropped.
        /// </summary>
        public MessageHandler MessageCallback { get; set; }
        private void updateMessage(string message)
        {
            if (MessageCallback != null) MessageCallback(message);
        }

        /// <summary>
        /// True only after processCanMessage stored the received value since the last capture
        /// request set the waiting value.
        /// </summary>
        private bool requestedTraceRecieved()
        {
            bool result;
            lock (captureState_Lock)
            {
                result = (CAPTURE_STATE & CAPTURE_RESULT_RECEIVED) == CAPTURE_RESULT_RECEIVED;
            }
            return result;
        }

        /// <summary>
        /// Stores the result in the private field and in the public GainResult under one lock.
        /// </summary>
        private void setGainSearchResult(GainResult result)
        {
            lock (gainSearchResult_Lock)
            {
                this.cgResult = result;
                this.GainResult = result;
            }
        }

        private void setTransformerSearchResult(TransformerSearchResult result)
        {
            lock (transformerSearchResult_Lock)
            {
                this.tfsResult = result;
            }
        }

        private void setFullTraceResult(FullTraceResult result)
        {
            lock (fullTraceResult_Lock)
            {
                this.ftResult = result;
            }
        }

        

        /// <summary>
        /// Gain-only calibration over a chosen window: sets the trace length from the window,
        /// bisects the gain with calibrateGain and stores the final index in GainResult.
        /// </summary>
        private void processCalibrationGain()
        {
            TraceMonitor.Debug("--- Start calibration -----------------------------");
            try
            {
                this.updateCalibrationState(CALIBRATION_RUNNING);

                updateMessage(SettingsSingleton.getInstance().Translator.getTranslation("Locate.Calibration.SearchGain"));
                // The one-second pause gives the message callback time to show the text before the
                // captures begin.
                System.Threading.Thread.Sleep(1000); // wait for updateMessage

                Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
                bool iceMode = Memory.getInstance().IsIceMode;

                AbstractRange range = RangeFactory.createRange(cbType, extendedRange, iceMode);

                GainSearchArgs args = this.GsArgs;
                // Without caller arguments the whole trace is the window and the final-for-display
                // check is used.
                if (args == null)
                {
                    args = new GainSearchArgs();
                    args.Start = 0;
                    args.Width = range.SamplesPerTrace;
                    args.TestLeadCalibrate = false;
                }

                // Trims the window to end at the trace end, e.g. SamplesPerTrace 2000, Start 500,
                // Width 1800 gives Width 1500.
                if (args.Start + args.Width >= range.SamplesPerTrace)
                {
                    args.Width = range.SamplesPerTrace - args.Start;
                }
                // The range settles on its own sample count for the requested time, so Width is
                // then taken from it rather than the request.
                range.requestTraceTimeUSec(args.Width * range.MIN_SAMPLE_PERIOD_USEC);
                args.Width = range.SamplesPerTrace;
                // The last argument is the negation of TestLeadCalibrate, so test-lead calibration
                // runs the check without the display mode.
                this.calibrateGain(false, args.Start, args.Start + args.Width, (args.TestLeadCalibrate ? false : true));

                GainResult result = new GainResult();
                result.GainIndex = _gain.Index;
                this.setGainSearchResult(result);

                // Service users see the found gain value for three seconds before the job reports
                // finished.
                if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                {
                    updateMessage(String.Format("gain: {0}", _gain.Value));
                    System.Threading.Thread.Sleep(3000);
                }
            }
            catch (Calibration.ThreadAborteException)
            {
            }
            catch (Exception ex)
            {
                TraceMonitor.LogException(ex);

                GainResult result = new GainResult();
                result.ErrorNr = CALIBRATION_GAIN_ERROR_UNKNOWN;
                this.setGainSearchResult(result);
            }
            GC.Collect();
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = 0;
            }
            this.stopCalibrationThread = false;
            this.updateCalibrationState(CALIBRATION_FINISHED);
            TraceMonitor.Debug("--- End calibration ------------------------------");
        }

        /// <summary>
        /// Pauses the step-by-step calibration. It stores the confirmation value and polls every
        /// 100 ms until calConfirm replaces it or a stop request makes it throw.
        /// </summary>
        private void waitForConfirmation()
        {
            if (this.stopCalibrationThread)
            {
                throw new Calibration.ThreadAborteException();
            }

            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = CALIBRATION_CONFIRMATION;
            }

            while (true)
            {
                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }

                if (!this.calWaitForConfirmation())
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Full calibration: tunes gain, finds the significant range and shrinks the trace until
        /// the terminator accepts it, then looks for the cable end, shrinking further while none is
        /// found and the trace is decimated. A final pass sets gain for display before CalResult is
        /// filled.
        /// </summary>
        private void processCalibrationNew()
        {
            TraceMonitor.Debug("--- Start calibration -----------------------------");
            try
            {
                this.updateCalibrationState(CALIBRATION_RUNNING);

                updateMessage(SettingsSingleton.getInstance().Translator.getTranslation("Locate.Calibration.SearchCableEnd"));

                CalibrationResult result = new CalibrationResult();
                // Stored in the field because getTDRTrace, called from calibrateGainNew, loads
                // each new capture into this same analyzer.
                analyze = AnalyzerFactory.newAnalyzer();

                this.interm = new Intermediate();
                cursor = 0;

                Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                ICableEndSearchTerminator t = CableEndSearchTerminatorFactory.createCableEndSearchTerminator(cbType);

                bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
                bool iceMode = Memory.getInstance().IsIceMode;

                // A fresh range replaces the shared one, so each calibration starts from the
                // board's default trace time, not from a previous run.
                _range = RangeFactory.createRange(cbType, extendedRange, iceMode);

                RangeVisitor rVisitor = new RangeVisitor(Const.TdrBufferSize);
                _range.accept(rVisitor);

                AbstractPulsewidth pulsewidth = PulsewidthFactory.createPulsewidth(cbType);
                PulsewidthRangeMediator med = new PulsewidthRangeMediator(pulsewidth, _range, cbType);
                med.setRecommendedPulsewidthForRange();

                int end = 30;
                // Start of the gain check window in samples, e.g. EndStartImpulse 100 and pulse
                // Value 50 give 100 + 100 / 10 = 110; start multiplies this by Step because
                // calibrateGainNew divides start by Step again.
                end = CalArgs.EndStartImpulse + (2 * pulsewidth.Value / 10);
                int start = end *rVisitor.Step;
                this.calibrateGainNew(rVisitor, start, _range, pulsewidth, false);
                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }
                if (confirmEverySingleStep)
                {
                    this.interm.info1st = String.Format("gain {0}, range {1}µs, pulse {2}", _gain.Index, _range.TraceTimeUSec, pulsewidth.ToString());
                    this.interm.info2nd = "Next step: Determine significant range";
                    this.interm.Range = _range.SamplesPerTrace;
                    
                    this.waitForConfirmation();
                }

                int sigRange = -1;
                int xPos = 0;
                int yPos = 0;
                // Loads the trace of the last gain-tuning capture; later passes of the loop
                // instead use the trace left by calibrateGainNew.
                analyze.SetTrace(traceDataSource.CloneTraceData().asNormalizedAnalyzeArrayTrimed());
                while (true)
                {
                    if (SettingsSingleton.getInstance().LoggedInUser >= Settings.LoggedInUserType.DEVELOPER)
                    {
                        Util.saveTraceForDebug(this.analyze.getBuffer(), "DetermineSignificantRange_" + sigRange.ToString());
                    }
                    _range.accept(rVisitor);
                    // Analyzer outputs are in decimated units and are scaled by Step into sample
                    // positions; sigRange is the cable-end position and xPos the significant
                    // length.
                    result.CableEnd = analyze.DetermineCableEndPosition(end / rVisitor.Step, out sigRange, out yPos, out xPos);
                    sigRange *= rVisitor.Step;
                    xPos *= rVisitor.Step;
                    yPos *= rVisitor.Step;
                    // xPos is kept at 400 samples or more and yPos at or below xPos, so a later
                    // shrink never asks for a tiny range.
                    if (xPos < 400)
                    {
                        xPos = 400;
                    }
                    if (yPos > xPos)
                    {
                        yPos = xPos;
                    }
                    // The board-specific terminator decides whether the significant length is
                    // short enough relative to the trace to warrant a shorter range.
                    bool flag = t.shouldRedoCableEndSearch(xPos, _range.SamplesPerTrace);
                    if (confirmEverySingleStep)
                    {
                        cursor = xPos;
                        this.interm.info1st = String.Format("significant range {0}µs", xPos * _range.MIN_SAMPLE_PERIOD_USEC);
                        this.interm.info2nd = "Next step: " + (flag ? "Reduce range again" : "Determine cable end");
                        this.waitForConfirmation();
                    }
                    if (flag)
                    {
                        // Shortens the trace to the significant length, re-picks the pulse width
                        // and retunes gain, then loops to measure the significant range again.
                        _range.requestTraceTimeUSec(Convert.ToDouble(xPos * _range.MIN_SAMPLE_PERIOD_USEC));
                        med = new PulsewidthRangeMediator(pulsewidth, _range, cbType);
                        med.setRecommendedPulsewidthForRange();
                        end = CalArgs.EndStartImpulse + (2 * pulsewidth.Value / 10);
                        _range.accept(rVisitor);
                        start = end * rVisitor.Step;
                        this.calibrateGainNew(rVisitor, start, _range, pulsewidth, false);
                        if (this.stopCalibrationThread)
                        {
                            throw new Calibration.ThreadAborteException();
                        }
                        if (confirmEverySingleStep)
                        {
                            this.interm.info1st = String.Format("gain {0}, range {1}µs, pulse {2}", _gain.Index, _range.TraceTimeUSec, pulsewidth.ToString());
                            this.interm.info2nd = "Next step: Determine significant range";
                            this.interm.Range = _range.SamplesPerTrace;
                            this.waitForConfirmation();
                        }
                    }
                    else
                    {
                        // Cable-end search reloads the current trace, as the confirmation pause or
                        // earlier steps may have followed the last load.
                        analyze.SetTrace(traceDataSource.CloneTraceData().asNormalizedAnalyzeArrayTrimed());
                        if (SettingsSingleton.getInstance().LoggedInUser >= Settings.LoggedInUserType.DEVELOPER)
                        {
                            Util.saveTraceForDebug(this.analyze.getBuffer(), "DetermineCableEndPosition_" + sigRange.ToString());
                        }
                        _range.accept(rVisitor);
                        result.CableEnd = analyze.DetermineCableEndPosition(end / rVisitor.Step, out sigRange, out yPos, out xPos);
                        sigRange *= rVisitor.Step;
                        xPos *= rVisitor.Step;
                        yPos *= rVisitor.Step;
                        // Another shrink is tried only when no cable end was found and the trace
                        // is still decimated; with Step 1 the loop ends even without a cable end.
                        flag = (result.CableEnd== CableEnd.NoCable) && (rVisitor.Step > 1);
                        if (confirmEverySingleStep)
                        {
                            cursor = sigRange;
                            this.interm.info1st = String.Format("{0}, pos {1}µs, range {2}µs, overall {3}µs", result.CableEnd.ToString(), sigRange * _range.MIN_SAMPLE_PERIOD_USEC, yPos * _range.MIN_SAMPLE_PERIOD_USEC, xPos * _range.MIN_SAMPLE_PERIOD_USEC);
                            this.interm.info2nd = "Next step:  " + (flag ? "Reduce range again" : "Adjust for display");
                            this.waitForConfirmation();
                        }
                        if (!flag)
                        {
                            break;
                        }
                        // Integer division before the multiply: xPos 1000 gives 750 samples, and
                        // 1001 also gives 750; below 400 samples the request is raised to 400.
                        _range.requestTraceTimeUSec(Convert.ToDouble(xPos / 4 *3 * _range.MIN_SAMPLE_PERIOD_USEC));
                        if (_range.SamplesPerTrace < 400)
                        {
                            _range.requestTraceTimeUSec(Convert.ToDouble(400 * _range.MIN_SAMPLE_PERIOD_USEC));
                        }

                        med = new PulsewidthRangeMediator(pulsewidth, _range, cbType);
                        med.setRecommendedPulsewidthForRange();

                        end = CalArgs.EndStartImpulse + (2 * pulsewidth.Value / 10);
                        _range.accept(rVisitor);
                        start = end * rVisitor.Step;
                        this.calibrateGainNew(rVisitor, start, _range, pulsewidth, false);


                        if (this.stopCalibrationThread)
                        {
                            throw new Calibration.ThreadAborteException();
                        }
                        if (confirmEverySingleStep)
                        {
                            this.interm.info1st = String.Format("gain {0}, range {1}µs, pulse {2}", _gain.Index, _range.TraceTimeUSec, pulsewidth.ToString());
                            this.interm.info2nd = "Next step: Determine significant range";
                            this.interm.Range = _range.SamplesPerTrace;
                            this.waitForConfirmation();
                        }
                    }
                }

                //fine calibration for scaling
                if (result.CableEnd != CableEnd.NoCable)
                {
                    _range.requestTraceTimeUSec(Convert.ToDouble(xPos * _range.MIN_SAMPLE_PERIOD_USEC));
                    med = new PulsewidthRangeMediator(pulsewidth, _range, cbType);
                    med.setRecommendedPulsewidthForRange();
                    end = CalArgs.EndStartImpulse + (4 * pulsewidth.Value / 10);
                }
                else
                {
                    xPos = _range.SamplesPerTrace;
                }
                // The window start for the final pass is EndStartImpulse plus 30 samples.
                end = CalArgs.EndStartImpulse + 30;
                _range.accept(rVisitor);
                start = end * rVisitor.Step;
                // Final pass with finalForDisplay true: the gain index is raised by two from the
                // tuned value and one more trace is captured.
                this.calibrateGainNew(rVisitor, start, _range, pulsewidth, true);
                if (confirmEverySingleStep)
                {
                    this.interm.info1st = String.Format("gain {0}, range {1}µs, pulse {2}", _gain.Index, _range.TraceTimeUSec, pulsewidth.ToString());
                    this.interm.info2nd = "Done";
                }

                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }

                TraceMonitor.Debug(string.Format("DetermineCableEndPosition: {0}, cable end pos: {1}", result.CableEnd.ToString(), sigRange * _range.MIN_SAMPLE_PERIOD_USEC));
                // Result positions are in samples at the final range; EndStartImpulse is echoed
                // back from CalArgs.
                result.CableEndPos = sigRange;
                result.Range = xPos;
                result.GainIndex = _gain.Index;
                result.ErrorNr = CALIBRATION_OK;
                result.CableEndPeak = analyze.CableEndPeak();

                result.EndStartImpulse = CalArgs.EndStartImpulse;
                this.CalResult = result;
            }
            catch (Calibration.ThreadAborteException)
            {
            }
            catch (Exception ex)
            {
                TraceMonitor.LogException(ex);
                // On failure the caller gets ErrorNr 10 with NoCable and position 0, so CalResult
                // is never left from an earlier run.
                CalibrationResult result = new CalibrationResult();
                result.ErrorNr = CALIBRATION_ERROR_UNKNOWN;
                result.CableEnd = CableEnd.NoCable;
                result.CableEndPos = 0;
                this.CalResult = result;
            }
            GC.Collect();
            lock (calibrationState_Lock)
            {
                CALIBRATION_STATE = 0;
            }
            this.stopCalibrationThread = false;
            this.updateCalibrationState(CALIBRATION_FINISHED);
            TraceMonitor.Debug("--- End calibration ------------------------------");
        }

        /// <summary>
        /// Adjusts _gain.Index by capturing and checking traces. finalForDisplay adds two to the
        /// index and captures once. Otherwise it starts at the middle index and lowers it by
        /// shrinking steps, raising it by the current increment and capturing again as long as
        /// CheckGain returns ToHigh.
        /// </summary>
        private void calibrateGainNew(etray_core.Capture.AbstractRangeVisitor rangeVisitor, int start, AbstractRange range, AbstractPulsewidth pulsewidth, bool finalForDisplay)
        {
            if (this.stopCalibrationThread)
            {
                throw new Calibration.ThreadAborteException();
            }

            if (finalForDisplay)
            {
                this._gain.Index +=2;

                this.logTDRGain();
                Memory.getInstance().PulseWidth.Index = pulsewidth.Index;
                this.getTDRTrace(rangeVisitor, 0, range, pulsewidth);
            }
            else
            {
                // Worked case with Count 16: index 8, increment 8, step 4. The first pass goes to
                // 4; each ToHigh adds 4. Later passes subtract 2 with increment 2, then 1 with
                // increment 1, and the loop ends once step is 0.
                this._gain.Index = (byte)(_gain.Count / 2);
                byte indexIncreament = (byte)(_gain.Count / 2);
                byte indexStep = (byte)(_gain.Count / 4);

                etray_analyze.GainCheck result = GainCheck.Ok;
                while (indexStep > 0 || result == GainCheck.ToHigh)
                {
                    this._gain.Index -= indexStep;
                    indexStep /= 2;
                    indexIncreament /= 2;
                    do
                    {
                        logTDRGain();
                        this.getTDRTrace(rangeVisitor, 0, range, pulsewidth);
                        // Window bounds are divided by Step because the analyzer works on the
                        // decimated trace.
                        result = analyze.CheckGain(start / rangeVisitor.Step, range.SamplesPerTrace / rangeVisitor.Step, finalForDisplay);

                        if (result == GainCheck.ToHigh) this._gain.Index += indexIncreament;
                    } while (result == GainCheck.ToHigh);
                }
            }
        }

        /// <summary>
        /// Only developer-level users get the gain logged and shown; the 300 ms pause slows the
        /// search so the display can follow it.
        /// </summary>
        private void logTDRGain()
        {
            if (SettingsSingleton.getInstance().LoggedInUser >= Settings.LoggedInUserType.DEVELOPER)
            {
                TraceMonitor.Debug("Gain: " + this._gain.Index);
                this.updateMessage("Gain: " + this._gain.Index);
                System.Threading.Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Captures one trace with the given range, gain and pulse width and loads it into the
        /// analyzer. The waiting value must be set before the capture request, otherwise an
        /// arriving signal would be ignored by processCanMessage.
        /// </summary>
        private void getTDRTrace(etray_core.Capture.AbstractRangeVisitor rangeVisitor, int start, AbstractRange range, AbstractPulsewidth pulsewidth)
        {
            // Created on demand so gain tuning works even when no calibration has set the analyzer
            // field.
            if (this.analyze == null)
            {
                analyze = AnalyzerFactory.newAnalyzer();
            }

            lock (captureState_Lock)
            {
                CAPTURE_STATE = CAPTURE_WAITING_FOR_RESULT;
            }

            Const.CaptureBoardType capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder captureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(capBoardType, unitType);
            CaptureConfig captureConfig = captureConfigBuilder.CancelJobs();

            CaptureParameters parameters = new CaptureParameters(rangeVisitor.Step, start, range, this._gain, pulsewidth, Memory.getInstance().DelayTime, captureConfig);
            // Records the range in Memory as the current one and clears any pending range request
            // before capturing.
            Memory.getInstance().CurrentRange = range;
            Memory.getInstance().RequestRange = null;
            this.hw.capture(parameters);

            // Waits up to 100 × 100 ms, about 10 s; if nothing arrives the analyzer still receives
            // whatever the trace source then holds.
            for (int i = 0; i < 100; i++)
            {
                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }

                if (this.requestedTraceRecieved())
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }

            analyze.SetTrace(traceDataSource.CloneTraceData().asNormalizedAnalyzeArrayTrimed());
            // Prepare runs after each new trace so CheckGain and the search methods see the
            // updated data.
            analyze.Prepare();
        }

        /// <summary>
        /// Bisects the gain index between 0 and MaxIndex with up to 20 captures, checking each
        /// trace over start to end with a local analyzer, and leaves _gain.Index at the upper bound
        /// found.
        /// </summary>
        private void calibrateGain(bool optimizeStepWidth, int start, int end, bool finalForDisplay)
        {
            etray_analyze.IAnalyzer analyze = AnalyzerFactory.newAnalyzer();
            byte index = this._gain.MaxIndex;
            byte b = 0;
            int num = 0;
            Const.CaptureBoardType cbType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;

            // These three board types first get one capture at the middle gain with pulse width
            // index 1 and step 1; this trace is not analysed here.
            if (cbType == Const.CaptureBoardType.PB_R4_4P || cbType == Const.CaptureBoardType.PB_R4_8P || cbType == Const.CaptureBoardType.MP1)
            {
                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }
                // (index - b) / 2 is integer division before Floor, e.g. MaxIndex 15 gives 0 + 7 =
                // 7.
                this._gain.Index = (byte)(b + Math.Floor((double)((index - b) / 2)));
                lock (captureState_Lock)
                {
                    CAPTURE_STATE = CAPTURE_WAITING_FOR_RESULT;
                }

                Const.CaptureBoardType capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                AbstractPulsewidth pulsewidth = PulsewidthFactory.createPulsewidth(capBoardType);
                //Limit puls on 70m cable
                pulsewidth.Index = 1; 

                bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
                bool iceMode = Memory.getInstance().IsIceMode;

                AbstractRange range = RangeFactory.createRange(capBoardType, extendedRange, iceMode);

                Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder captureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(capBoardType, unitType);
                CaptureConfig captureConfig = captureConfigBuilder.CancelJobs();

                CaptureParameters parameters = new CaptureParameters(1, 0, range, this._gain, pulsewidth, Memory.getInstance().DelayTime, captureConfig);
                Memory.getInstance().CurrentRange = range;
                Memory.getInstance().RequestRange = null;
                this.hw.capture(parameters);

                for (int j = 0; j < 100; j++)
                {
                    if (this.stopCalibrationThread)
                    {
                        throw new Calibration.ThreadAborteException();
                    }

                    if (this.requestedTraceRecieved())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            // Bisection between b, the highest index known to overmodulate (starting at 0), and
            // index, the lowest known not to (starting at MaxIndex). Overmodulation moves b up and
            // any other result moves index down. The loop stops when the two are adjacent or after
            // 20 captures, and _gain.Index is then set to index.
            while ((1 < (index - b)) && (num < 20))
            {
                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }
                // Example with MaxIndex 15: index 7 tested; on ToHigh b becomes 7 and the next
                // test is 7 + 4 = 11; otherwise index becomes 7 and the next test is 3.
                this._gain.Index = (byte)(b + Math.Floor((double)((index - b) / 2)));
                if (SettingsSingleton.getInstance().LoggedInUser >= Settings.LoggedInUserType.TORTEDOR_SERVICE)
                {
                    TraceMonitor.Debug("Gain: " + this._gain.Value);
                    updateMessage("Gain: " + this._gain.Value + ", " + num + ", " + b + ", " + index);
                    System.Threading.Thread.Sleep(300);
                }
                // With optimizeStepWidth the step is the window length over TdrBytePerFrame times
                // 256, rounded and held at least 1; otherwise it is 4. The gain-only calibration
                // passes false.
                byte width = optimizeStepWidth ? ((byte)Math.Round(((double)(end - start) / Const.TdrBytePerFrame) * 0x100)) : ((byte)4);
                if (width < 1)
                {
                    width = 1;
                }
                lock (captureState_Lock)
                {
                    CAPTURE_STATE = CAPTURE_WAITING_FOR_RESULT;
                }
                Const.CaptureBoardType type2 = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
                bool iceMode = Memory.getInstance().IsIceMode;

                AbstractRange range2 = RangeFactory.createRange(type2, extendedRange, iceMode);

                Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder captureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(type2, unitType);
                CaptureConfig captureConfig = captureConfigBuilder.CancelJobs();

                // Uses the pulse width stored in Memory, unlike calibrateGainNew, which gets one
                // passed in.
                CaptureParameters parameters2 = new CaptureParameters(width, 0, range2, this._gain, Memory.getInstance().PulseWidth, Memory.getInstance().DelayTime, captureConfig);
                Memory.getInstance().CurrentRange = range2;
                Memory.getInstance().RequestRange = null;
                this.hw.capture(parameters2);

                for (int k = 0; k < 100; k++)
                {
                    if (this.stopCalibrationThread)
                    {
                        throw new Calibration.ThreadAborteException();
                    }

                    if (this.requestedTraceRecieved())
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                // The full normalized array is analysed here, so start and end are used as sample
                // positions without division by a step.
                analyze.SetTrace(this.traceDataSource.CloneTraceData().asNormalizedAnalyzeArray());
                analyze.Prepare();

                etray_analyze.GainCheck result = analyze.CheckGain(start, end, finalForDisplay);

                TraceMonitor.Debug(string.Format("CheckGain: {0}, gain: {1}", result.ToString(), _gain.Value));
                if (result == etray_analyze.GainCheck.ToHigh)
                {
                    b = this._gain.Index;
                }
                else
                {
                    index = this._gain.Index;
                }
                num++;
            }
            this._gain.Index = index;
        }

        /// <summary>
        /// Builds one trace from up to four 2000-sample captures: for range 8000, offsets 0, 2000,
        /// 4000 and 6000, copying each chunk into place and adding 2000 to td.Count.
        /// </summary>
        private void sampleFullTrace(int range, Util.TraceData td, byte gainIndex, byte pulse)
        {
            for (int j = 0; (j < 4) && ((j * 0x7d0) < range); j++)
            {
                lock (captureState_Lock)
                {
                    CAPTURE_STATE = CAPTURE_WAITING_FOR_RESULT;
                }

                Const.CaptureBoardType capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                // Fresh gain and pulse-width objects are built from the indices, so the shared
                // _gain is not changed by the full capture.
                AbstractGain gain = GainFactory.createGain(capBoardType);
                gain.Index = gainIndex;

                AbstractPulsewidth pulsewidth = PulsewidthFactory.createPulsewidth(capBoardType);
                pulsewidth.Index = pulse;

                var list = new List<ICaptureOption>();
                list.Add(new NoneCaptureOption());
                CaptureConfig noneConfig = new CaptureConfig(list);

                bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
                bool iceMode = Memory.getInstance().IsIceMode;

                AbstractRange range2 = RangeFactory.createRange(capBoardType, extendedRange, iceMode);
                range2.requestTraceTimeUSec((Const.TdrBufferSize * range2.MIN_SAMPLE_PERIOD_USEC));
                
                // Only the first chunk passes true as the last capture parameter.
                CaptureParameters parameters = new CaptureParameters(1, j * Const.TdrBufferSize, range2, gain, pulsewidth, Memory.getInstance().DelayTime, noneConfig, (j == 0));
                this.hw.capture(parameters);
                for (int i = 0; i < 100; i++)
                {
                    if (this.stopCalibrationThread)
                    {
                        throw new Calibration.ThreadAborteException();
                    }
                    if (this.requestedTraceRecieved())
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                Util.TraceData data = this.traceDataSource.CloneTraceData();
                for (int k = 0; k < 0x7d0; k++)
                {
                    td.TraceBuffer[(j * 0x7d0) + k] = data.TraceBuffer[(j * 0x7d0) + k];
                }
                td.Count += 0x7d0;
            }
        }

        /// <summary>
        /// Captures a multishot trace in one request with the TDRFullTrace configuration and copies
        /// every captured sample into td, resetting its count first; td must hold at least
        /// data.Count samples, and the caller sizes it to 8192.
        /// </summary>
        private void sampleFullTraceMS(int range, Util.TraceData td, byte gainIndex, byte pulse)
        {
            lock (captureState_Lock)
            {
                CAPTURE_STATE = CAPTURE_WAITING_FOR_RESULT;
            }

            Const.CaptureBoardType capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            AbstractGain gain = GainFactory.createGain(capBoardType);
            gain.Index = gainIndex;

            AbstractPulsewidth pulsewidth = PulsewidthFactory.createPulsewidth(capBoardType);
            pulsewidth.Index = pulse;

            ICaptureConfigBuilder builder = new MultishotCaptureConfigBuilder();
            CaptureConfig multishotConfig = builder.TDRFullTrace();

            bool extendedRange = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
            bool iceMode = Memory.getInstance().IsIceMode;

            AbstractRange range2 = RangeFactory.createRange(capBoardType, extendedRange, iceMode);
            // Trace time is range samples times the minimum sample period, e.g. 8192 samples at
            // 0.01 µs would request 81.92 µs.
            range2.requestTraceTimeUSec(range * range2.MIN_SAMPLE_PERIOD_USEC);

            CaptureParameters parameters = new CaptureParameters(1, 0, range2, gain, pulsewidth, Memory.getInstance().DelayTime, multishotConfig, false);
            this.hw.capture(parameters);
            for (int i = 0; i < 100; i++)
            {
                if (this.stopCalibrationThread)
                {
                    throw new Calibration.ThreadAborteException();
                }
                if (this.requestedTraceRecieved())
                {
                    break;
                }
                Thread.Sleep(100);
            }
            Util.TraceData data = this.traceDataSource.CloneTraceData();
            td.Count = 0;
            for (int k = 0; k < data.Count; k++)
            {
                td.TraceBuffer[k] = data.TraceBuffer[k];
                td.Count++;
            }
        }
    }
}
