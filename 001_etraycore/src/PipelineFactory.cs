using System.Collections.Generic;

namespace etray_core
{
    public static class PipelineFactory
    {
        /// <summary>
        /// Legacy boards get the low-pass then high-pass filter pipeline for the capture's pulse
        /// width and step; the multishot board gets the pass-through pipeline, as its traces are
        /// used unfiltered. Unlisted board types return null, which the hardware controller treats
        /// as no pipeline.
        /// </summary>
        public static List<AbstractPipelineSegment> CreatePipeline(Const.CaptureBoardType pulseboard, PipelineParameterAdapter parameters)
        {
            switch (pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return PipelineBuilder.buildLegacyPipeline(parameters.PulsewidthNanoseconds, parameters.Stepwidth);
                case Const.CaptureBoardType.MULTISHOT:
                    return PipelineBuilder.buildMultishotPipeline();
            }
            return null;
        }
    }
}
