/*
 * Visitor that turns a capture option into a legacy range index. TDR, trigger, immediate and burn
 * ARM options look up the range's trace time in a fixed table. The signature-trigger option uses a
 * separate multishot index, and every other option leaves the index as it was. Callers visit the
 * option and then read Index.
 */
using System;
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class RangeIndexAdapter : ICaptureOptionVisitor
    {
        protected AbstractRange _abstractRange;

        protected byte _index;
        public virtual byte Index 
        { 
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Maps trace time in microseconds to an index; each key doubles the previous one, so 10.24
        /// gives 3 and 655.36 gives 9. Lookup uses exact double equality.
        /// </summary>
        protected Dictionary<double, byte> _TDRTraceTimeUSecToRangeIndex;        
        /// <summary>
        /// One past the table's highest index, keeping it apart from every TDR range.
        /// </summary>
        protected readonly byte MULTISHOT_ICE_INDEX;
        
        public RangeIndexAdapter( AbstractRange abstractRange)
        {
            _TDRTraceTimeUSecToRangeIndex = new Dictionary<double, byte>();

            _TDRTraceTimeUSecToRangeIndex.Add(1.28, 0);
            _TDRTraceTimeUSecToRangeIndex.Add(2.56, 1);
            _TDRTraceTimeUSecToRangeIndex.Add(5.12, 2);
            _TDRTraceTimeUSecToRangeIndex.Add(10.24, 3);
            _TDRTraceTimeUSecToRangeIndex.Add(20.48, 4);
            _TDRTraceTimeUSecToRangeIndex.Add(40.96, 5);
            _TDRTraceTimeUSecToRangeIndex.Add(81.92, 6);
            _TDRTraceTimeUSecToRangeIndex.Add(163.84, 7);
            _TDRTraceTimeUSecToRangeIndex.Add(327.68, 8);
            _TDRTraceTimeUSecToRangeIndex.Add(655.36, 9); //legacy range enums 0-9

            MULTISHOT_ICE_INDEX = 10;

            _abstractRange = abstractRange;
        }

        /// <summary>
        /// Throws KeyNotFoundException when TraceTimeUSec is not exactly one of the ten keys.
        /// </summary>
        protected byte getTDR_or_ARM_Index()
        {
            return _TDRTraceTimeUSecToRangeIndex[_abstractRange.TraceTimeUSec];
        }

        public void visit(TDRCaptureOption tco)
        {
            _index = getTDR_or_ARM_Index();
        }

        /// <summary>
        /// Options with empty visits leave the previous index in place, or 0 if nothing has set it
        /// yet.
        /// </summary>
        public void visit(FullCaptureOption fco)
        {
            
        }

        public void visit(TriggerCaptureOption tco)
        {
            _index = getTDR_or_ARM_Index();                
        }

        public void visit(CalibrateCaptureOption cco)
        {
            
        }

        public void visit(PreTriggerCaptureOption ptco)
        {
            
        }

        public void visit(LiveUpdateCaptureOption luco)
        {
            
        }

        public void visit(SigTriggerCaptureOption stco)
        {
            _index = MULTISHOT_ICE_INDEX;
        }

        public void visit(ForceCaptureOption fco)
        {
            
        }

        public void visit(ImmediateCaptureOption ico)
        {
            _index = getTDR_or_ARM_Index();
        }

        public void visit(BurnARMCaptureOption baco)
        {
            _index = getTDR_or_ARM_Index();            
        }
    }
}
