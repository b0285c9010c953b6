using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    /**
     * \brief PipelineBuilder
     *
     * This class builds a pipeline for legacy or MULTISHOT mode
     */
    public class PipelineBuilder
    {
        /**
        * \brief BuildLegacyPipeline
        * 
        * This method builds a legacy pipeline (LPF,HPF)
        * 
        * \param pulsewidthNanoseconds a given pulsewidthNanoseconds
        * \param step should be a given PulseWidthPerPipelineStep
        */
        public static List<AbstractPipelineSegment> buildLegacyPipeline(int pulsewidthNanoseconds, byte step)
        {
            // Order matters: LPF first, then HPF, since First() and Last() are used to connect
            // them.
            List<AbstractPipelineSegment> etrayPipeline = new List<AbstractPipelineSegment>();

            //LPF
            Capture.IFilterSegmentBuilder lpfBuilder = new Capture.LPFSegmentBuilder();
            FilterSegmentBuildDirector lpfBuildDirector = new FilterSegmentBuildDirector(lpfBuilder);
            lpfBuildDirector.Construct(pulsewidthNanoseconds, step);
            // The cast assumes the builder result derives from AbstractPipelineSegment; otherwise
            // an InvalidCastException is thrown.
            etrayPipeline.Add((AbstractPipelineSegment)lpfBuilder.GetResult());

            //HPF
            Capture.IFilterSegmentBuilder hpfBuilder = new Capture.HPFSegmentBuilder();
            FilterSegmentBuildDirector hpfBuildDirector = new FilterSegmentBuildDirector(hpfBuilder);
            hpfBuildDirector.Construct(pulsewidthNanoseconds, step);
            etrayPipeline.Add((AbstractPipelineSegment)hpfBuilder.GetResult());

            //Connect both filter segments
            etrayPipeline.First().addTraceDataListener(etrayPipeline.Last());

            return etrayPipeline;
        }

        /**
        * \brief BuildMultishotPipeline
        * 
        * This method builds a simple n/a pipeline sufficient for MULTISHOT mode.
        * 
        */
        public static List<AbstractPipelineSegment> buildMultishotPipeline()
        {
            List<AbstractPipelineSegment> etrayPipeline = new List<AbstractPipelineSegment>();

            //MULTISHOT is the N/A pipeline ;-)
            etrayPipeline.Add(new NullPipelineSegment());
            return etrayPipeline;
        }
    }
}
