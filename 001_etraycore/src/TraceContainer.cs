using System;
using etray_core.Capture;
using System.Collections.Generic;
using static etray_core.Util;
using static etray_core.Const;

namespace etray_core
{
    /// <summary>
    /// Containter to hold the captured TDR traces: FaultTrace, WellTrace, 
    /// RawFaultTraceList and the already analyzed TraceList.
    /// </summary>
    public class TraceContainer:ITraceContainer
    {
        /// <summary>
        /// Index of the currently selected RawFaultTrace in RawFaultTraceList
        /// </summary>
        protected int _rawFaultTraceIndex = 0;

        /// <summary>
        /// The FaultTrace captured in Multishot Mode
        /// </summary>
        private TraceData faultTrace;
        /// <summary>
        /// OptimalFaultTrace which is selected automatically according to a algorithm
        /// </summary>
        protected TraceData _optimalFaultTrace;
        /// <summary>
        /// SecondaryFaultTrace which is selected automatically according to a algorithm
        /// </summary>
        protected TraceData _secondaryFaultTrace;
        /// <summary>
        /// All raw FaultTraces captured in Multishot mode which wasn't average
        /// </summary>
        protected List<TraceData> _rawFaultTraceList;
        /// <summary>
        /// Primary well Trace, if no reading was done by the active system, this is null
        /// </summary>
        private TraceData primaryWellTrace;
        /// <summary>
        /// Secondary well Trace, if no reading was done by the active system, this is null
        /// </summary>
        private TraceData secondaryWellTrace;

        /// <summary>
        /// The Autoiterator mode
        /// </summary>
        protected FaultTraceIteratorStrategyFactory.AutoIteratorMode _autoIteratorMode = FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace;
        
        /// <summary>
        /// The Pulseboard Type that was used to capture the traces.
        /// </summary>
        protected CaptureBoardType _pulseBoardType = CaptureBoardType.MP1;

        /// <summary>
        /// Empty rather than null, so clones and readers always get a string.
        /// </summary>
        protected string _SWVersion = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public TraceContainer(){
            TraceList = new List<TraceData>();
            TransformerList = new List<TransformerData>();
        }

        /// <summary>
        /// The TDR Mode which was selected when the traces were captured.
        /// </summary>
        public Settings.TDRMode TDRMode { get; set; }

        /// <summary>
        /// The Autoiterator mode
        /// </summary>
        public FaultTraceIteratorStrategyFactory.AutoIteratorMode AutoIteratorMode
        {
            get { return this._autoIteratorMode; }
            set { this._autoIteratorMode = value; }
        }
        /// <summary>
        /// The Pulseboard Type that was used to capture the traces.
        /// </summary>
        public CaptureBoardType PulseBoardType
        {
            get { return this._pulseBoardType; }
            set { this._pulseBoardType = value; }
        }

        public string SWVersion
        {
            get { return this._SWVersion; }
            set { this._SWVersion = value; }
        }

        /// <summary>
        /// Double dispatch: the visitor decides what to do with this container.
        /// </summary>
        public void accept(TraceContainerVisitor tcv) {
            tcv.visit(this);
        }


        /// <summary>
        /// Creates a TraceContainer which holds clone instances to this TraceContainer.
        /// </summary>
        /// <returns>A cloned TraceContainer</returns>
        public TraceContainer clone()
        {
            TraceContainer tc = new TraceContainer();
  
            if (null != this.PrimaryWellTrace)
                tc.PrimaryWellTrace = this.PrimaryWellTrace.clone();

            if (null != this.FaultTrace)
                tc.FaultTrace = this.FaultTrace.clone();

            if (null != this.OptimalFaultTrace)
                tc.OptimalFaultTrace = this.OptimalFaultTrace.clone();

            if (null != this.RawFaultTraceList)
            {
                List<TraceData> tdlist = new List<TraceData>();
                foreach (TraceData td in this.RawFaultTraceList)
                    tdlist.Add(td.clone());

                tc.RawFaultTraceList = tdlist;
            }

            if (null != this.SecondaryFaultTrace)
                tc.SecondaryFaultTrace = this.SecondaryFaultTrace.clone();

            if (null != this.SecondaryWellTrace)
                tc.SecondaryWellTrace = this.SecondaryWellTrace.clone();

            tc._rawFaultTraceIndex = this._rawFaultTraceIndex;
            tc.TDRMode = this.TDRMode;
            tc.AutoIteratorMode = this.AutoIteratorMode;
            tc.PulseBoardType = this.PulseBoardType;
            tc.SWVersion = this.SWVersion;

            if (null != this.TraceList)
            {
                foreach (TraceData td in this.TraceList)
                    tc.TraceList.Add(td.clone());
            }

            if (null != this.TransformerList)
                tc.TransformerList.AddRange(this.TransformerList);

            return tc;
        }

        /// <summary>
        /// Jumps to the default multishot index. This needs the list to hold more entries than that
        /// index, or indexing throws. Unlike the next and previous methods, it shares the list
        /// entry instead of cloning it and does not retag its type.
        /// </summary>
        public void setRawFaultTrace()
        {
            if (null == this.RawFaultTraceList)
                return;

            this._rawFaultTraceIndex = Const.MULTISHOT_DEFAULT_FAULT_TRACE_INDEX;
            this.faultTrace = this.RawFaultTraceList[this._rawFaultTraceIndex];
        }


        /// <summary>
        /// The index is kept within 0 to Count-1 only through these checks; they guard next and
        /// previous stepping.
        /// </summary>
        public bool hasNextRawFaultTrace()
        {
            if (null == this.RawFaultTraceList)
                return false;

            if ((this._rawFaultTraceIndex + 1) >= this.RawFaultTraceList.Count)
                return false;

            return true;
        }

        public bool hasPrevRawFaultTrace()
        {
            if (null == this.RawFaultTraceList)
                return false;

            if ((this._rawFaultTraceIndex - 1) < 0)
                return false;

            return true;
        }

        public void setNextRawFaultTrace()
        {
            if (false == hasNextRawFaultTrace())
                return;

            this._rawFaultTraceIndex++;
            // A clone is used because the FaultTrace setter retags the type; without it the entry
            // in the raw list would lose its RAW_FAULT_TRACE tag.
            this.FaultTrace = this.RawFaultTraceList[this._rawFaultTraceIndex].clone();

        }
        public void setPrevRawFaultTrace()
        {
            if (false == hasPrevRawFaultTrace())
                return;

            this._rawFaultTraceIndex--;
            this.FaultTrace = this.RawFaultTraceList[this._rawFaultTraceIndex].clone();
        }

        /// <summary>
        /// One-based, for display: index 0 shows as trace 1.
        /// </summary>
        public int getRawFaultTraceNumber()
        {
            return (this._rawFaultTraceIndex + 1);
        }

        public int getRawFaultTraceListCount()
        {
            if (null == this.RawFaultTraceList)
                return 0;

            return this.RawFaultTraceList.Count;
        }

        /// <summary>
        /// The captured FaultTrace.
        /// </summary>
        public TraceData FaultTrace
        {
            get { return this.faultTrace; }
            set { 
                this.faultTrace = value;
                if (null != this.faultTrace)
                    this.faultTrace.Typ = TraceData.TraceTyp.FAULT_TRACE;
            }
        }

        /// <summary>
        /// The automatically determined OptimalFaultTrace.
        /// </summary>
        public TraceData OptimalFaultTrace
        {
            // A null value is ignored, so once set, the optimal trace cannot be cleared through
            // this property.
            get { return this._optimalFaultTrace; }
            set {
                if (null == value )
                    return;

                this._optimalFaultTrace = value;
                this._optimalFaultTrace.Typ = TraceData.TraceTyp.OPTIMAL_FAULT_TRACE;
            }
        }

        /// <summary>
        /// The automatically determined SecondaryFaultTrace
        /// </summary>
        public TraceData SecondaryFaultTrace
        {
            get { return this._secondaryFaultTrace; }
            set
            {
                if (null == value)
                    return;
                this._secondaryFaultTrace = value;
                this._secondaryFaultTrace.Typ = TraceData.TraceTyp.SECONDARY_FAULT_TRACE;
            }
        }

        /// <summary>
        /// The list of raw FaultTraces captured in Multishot mode, but not averaged.
        /// </summary>
        public List<TraceData> RawFaultTraceList
        {
            get { return this._rawFaultTraceList; }
            // Tags every entry as raw. This changes the TraceData objects passed in, and the list
            // itself is kept by reference.
            set
            {
                this._rawFaultTraceList = value;
                if (null != value)
                {
                    for (int i = 0; i < this._rawFaultTraceList.Count; i++)
                        this._rawFaultTraceList[i].Typ = TraceData.TraceTyp.RAW_FAULT_TRACE;
                }
            }
        }

        /// <summary>
        /// The primary WellTrace captured automatically when measuring in Multishot mode.
        /// </summary>
        public TraceData PrimaryWellTrace
        {
            get { return this.primaryWellTrace; }
            set {
                this.primaryWellTrace = value;
                if (null != this.primaryWellTrace)
                    this.primaryWellTrace.Typ = TraceData.TraceTyp.PRIMARY_WELL_TRACE;
            }
        }

        /// <summary>
        /// The secondary primary WellTrace captured automatically when measuring in Multishot mode.
        /// </summary>
        public TraceData SecondaryWellTrace
        {
            get { return this.secondaryWellTrace; }
            set
            {
                this.secondaryWellTrace = value;
                if (null != this.secondaryWellTrace)
                    this.secondaryWellTrace.Typ = TraceData.TraceTyp.SECONDARY_WELL_TRACE;
            }
        }

        /// <summary>
        /// Removes debug traces and keeps the order of the others. GC.Collect frees memory at once
        /// on a device with little of it.
        /// </summary>
        public void ClearDebugTraceData() {
            if (null != this.TraceList && this.TraceList.Count > 0) {
                List<TraceData> list = new List<TraceData>();
                foreach (TraceData t in this.TraceList) {
                    if (false == ( t is DebugTraceData) )
                        list.Add(t);
                }
                this.TraceList.Clear();
                if (list.Count > 0)
                    this.TraceList.AddRange(list);

                GC.Collect();
            }

        }

        public List<TraceData> TraceList { get; set; }

        public List<TransformerData> TransformerList { get; set; }
    }
}
