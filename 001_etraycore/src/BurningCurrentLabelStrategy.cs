using System;
using System.Drawing;

namespace etray_core
{
    /// <summary>
    /// Text and colour of the current label on the burn screens.
    /// </summary>
    public interface BurningCurrentLabelStrategy
    {
        String getLabelText();

        SolidBrush getLabelSolidBrush();
    }
}
