/*
 * Supplies the three fixed strings a value-selection screen shows: a caption, a short label for
 * the value, and a longer description. The abstract base exposes them through read-only
 * properties. Each subclass sets its own trio in its constructor, and nothing changes them
 * afterwards. SelectableValueScreenTextFactory picks the subclass for a filter type and a kind of
 * setting, returning null wherever no text exists for that pair.
 */
using System;

namespace etray_core.gui.screen
{
    public abstract class SelectableValueScreenText
    {
        protected String _captionText;
        protected String _specificationText;
        protected String _descriptionText;

        public SelectableValueScreenText()
        {
            // Only caption and specification get empty defaults; description stays null in a
            // subclass that does not set it, though every subclass here does.
            _captionText = _specificationText = String.Empty;
        }
        public String CaptionText
        {
            get { return _captionText; }
        }
        public String SpecificationText
        {
            get { return _specificationText; }
        }
        public String DescriptionText
        {
            get { return _descriptionText; }
        }
    }
    public class LPFCutoffFrequencyScreenText : SelectableValueScreenText
    {
        /// <summary>
        /// base() runs first, so these assignments replace the empty defaults.
        /// </summary>
        public LPFCutoffFrequencyScreenText() : base()
        {
            _captionText = "Low Pass Cutoff Frequency";
            _specificationText = "Low Pass:";
            _descriptionText = "Low Pass Filtering Cutoff:";
        }
    }
    public class HPFCutoffFrequencyScreenText : SelectableValueScreenText
    {
        /// <summary>
        /// CreateFilterCutoffScreenText returns this for HighPass and its low pass counterpart for
        /// LowPass.
        /// </summary>
        public HPFCutoffFrequencyScreenText() : base()
        {
            _captionText = "High Pass Cutoff Frequency";
            _specificationText = "High Pass:";
            _descriptionText = "High Pass Filtering Cutoff:";
        }
    }
    public class LPFKValueScreenText : SelectableValueScreenText
    {
        public LPFKValueScreenText()
            : base()
        {
            _captionText = "LPF Coefficient K Value";
            _specificationText = "K Value:";
            _descriptionText = "LPF K Value:";
        }
    }
    public class HPFKValueScreenText : SelectableValueScreenText
    {
        public HPFKValueScreenText()
            : base()
        {
            _captionText = "HPF Coefficient K Value";
            _specificationText = "K Value:";
            _descriptionText = "HPF K Value:";
        }
    }
    /// <summary>
    /// Each method maps a FilterSelection to the text for one settings screen; a selection its
    /// switch does not list yields null.
    /// </summary>
    public class SelectableValueScreenTextFactory
    {
        public static SelectableValueScreenText CreateFilterCutoffScreenText(FilterSelection fs)
        {
            switch (fs)
            {
                case FilterSelection.HighPass: return new HPFCutoffFrequencyScreenText();
                case FilterSelection.LowPass: return new LPFCutoffFrequencyScreenText();
            }
            return null;
        }
        /// <summary>
        /// Only LowPass has filtering method text; HighPass yields null, matching the high pass
        /// strategy, whose property list has no FilteringMethod.
        /// </summary>
        public static SelectableValueScreenText CreateFilteringMethodScreenText(FilterSelection fs)
        {
            switch (fs)
            {
                case FilterSelection.LowPass: return new LPFFilteringMethodText();
            }
            return null;
        }
        /// <summary>
        /// Both filter types have coefficient text here, as they do K value text in the method
        /// below.
        /// </summary>
        public static SelectableValueScreenText CreateCoefficientScreenText(FilterSelection fs)
        {
            switch (fs)
            {
                case FilterSelection.LowPass: return new LPFCoefficientScreenText();
                case FilterSelection.HighPass: return new HPFCoefficientScreenText();
            }
            return null;
        }
        public static SelectableValueScreenText CreateKValueScreenText(FilterSelection fs)
        {
            switch (fs)
            {
                case FilterSelection.LowPass: return new LPFKValueScreenText();
                case FilterSelection.HighPass: return new HPFKValueScreenText();
            }
            return null;
        }
    }

    public class LPFFilteringMethodText : SelectableValueScreenText
    {
        /// <summary>
        /// There is no explicit base() call, but the parameterless base constructor still runs
        /// first, so the defaults are set before these lines.
        /// </summary>
        public LPFFilteringMethodText()
        {
            _captionText = "Low Pass Filtering Direction";
            _descriptionText = "Low Pass Filtering Direction:";
            _specificationText = "Direction:";
        }
    }
    public class LPFCoefficientScreenText : SelectableValueScreenText
    {
        public LPFCoefficientScreenText()
        {
            _captionText = "Low Pass Coeff. Calculation Method";
            _descriptionText = "LPF Coeff. Calculation Method:";
            _specificationText = "Method:";
        }
    }

    /// <summary>
    /// No factory method here returns this type or the three after it.
    /// </summary>
    public class PosPeakToleranceScreenText : SelectableValueScreenText
    {
        public PosPeakToleranceScreenText()
        {
            _captionText = "Positive Peak Tolerance";
            _descriptionText = "Positive peak tolerance:";
            // The specification labels of these four texts give their unit as points.
            _specificationText = "Tolerance (points):";
        }
    }
    public class SmallPosPeakRemovalScreenText : SelectableValueScreenText
    {
        public SmallPosPeakRemovalScreenText()
        {
            _captionText = "Small Pos. Peak Removal";
            _descriptionText = "Remove all small pos. peaks less than:";
            _specificationText = "Threshold (points):";
        }
    }
    public class TraceConvergenceDistScreenText : SelectableValueScreenText
    {
        public TraceConvergenceDistScreenText()
        {
            _captionText = "Trace Convergance Distance";
            _descriptionText = "Max. dist. between TDR/fault trace:";
            _specificationText = "Max Distance (points):";
           
        }
    }
    public class TraceConvergenceTriesScreenText : SelectableValueScreenText
    {
        public TraceConvergenceTriesScreenText()
        {
            _captionText = "Trace Convergence Tries";
            _descriptionText = "Points to left of convergence:";
            _specificationText = "Tries (points)";
        }
    }
    /// <summary>
    /// CreateCoefficientScreenText returns this for HighPass.
    /// </summary>
    public class HPFCoefficientScreenText : SelectableValueScreenText
    {
        public HPFCoefficientScreenText()
        {
            _captionText = "High Pass Coeff. Calculation Method";
            _descriptionText = "HPF Coeff. Calculation Method:";
            _specificationText = "Method:";
        }
    }
}
