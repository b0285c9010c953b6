/*
 * Holds the capture options as given and passes a visitor to each one in list order, so every
 * option calls the matching visit overload on that visitor.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class CaptureConfig
    {
        protected List<ICaptureOption> _captureOptionList;

        public CaptureConfig(List<ICaptureOption> captureOptions)
        {
            _captureOptionList = captureOptions;
        }

        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            foreach (ICaptureOption co in _captureOptionList)
            {
                co.acceptCaptureOptionVisitor(visitor);
            }
        }
    }
}
