/*
 * Copies the pulse width and step width out of a CaptureParameters object into two settable
 * properties.
 */
namespace etray_core
{
    public class PipelineParameterAdapter
    {
        public PipelineParameterAdapter(CaptureParameters cp)
        {
            // Unwraps Pulsewidth through .Value; only the number is kept, not the parameters
            // object.
            this.PulsewidthNanoseconds = cp.Pulsewidth.Value;
            this.Stepwidth = cp.StepWidth;
        }

        public int PulsewidthNanoseconds { get; set; }
        public byte Stepwidth { get; set; }
    }
}
