/*
 * Filters capture options by their exact runtime type. The class is a visitor: each option's
 * accept method calls back the overload for its own type. That overload keeps the option only if
 * the reject list given at construction holds no object of the same runtime type. Kept options
 * build up in CollectedCaptureOptions in visit order, and visiting the same option twice adds it
 * twice. The reject list is stored by reference, so later changes to it affect later visits, and
 * it must not be null because every visit calls Find on it.
 */
using System.Collections.Generic;
using etray_core.Capture;

namespace etray_core.Capture
{
    public class CaptureOptionCollector : ICaptureOptionVisitor
    {
        /// <summary>
        /// Only the runtime types of these entries matter; their state is never read, and a null
        /// entry makes the type test throw.
        /// </summary>
        protected List<ICaptureOption> _rejectedCaptureOptions;
        protected List<ICaptureOption> _collectedCaptureOptions;

        /// <summary>
        /// Returns the live internal list, so callers see later visits and can change its contents.
        /// </summary>
        public List<ICaptureOption> CollectedCaptureOptions
        {
            get { return _collectedCaptureOptions; }
        }

        public CaptureOptionCollector
            (List<ICaptureOption> captureOptionsToReject)
        {
            _rejectedCaptureOptions = captureOptionsToReject;
            _collectedCaptureOptions = new List<ICaptureOption>();
        }

        /// <summary>
        /// Matching uses GetType equality, so an instance of a derived type is not rejected by an
        /// instance of its base type. Every overload below repeats the same test for its own
        /// parameter type.
        /// </summary>
        public void visit(FullCaptureOption fco)
        {
            // List.Find returns null for an interface element type when no element matches, so the
            // option is added only when no rejected entry shares its type.
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == fco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(fco);
            }
        }

        public void visit(TriggerCaptureOption tco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == tco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(tco);
            }
        }

        public void visit(CalibrateCaptureOption cco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == cco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(cco);
            }
        }

        public void visit(PreTriggerCaptureOption ptco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == ptco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(ptco);
            }
        }

        public void visit(LiveUpdateCaptureOption luco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == luco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(luco);
            }
        }

        public void visit(SigTriggerCaptureOption stco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == stco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(stco);
            }
        }


        public void visit(ForceCaptureOption fco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == fco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(fco);
            }
        }

        public void visit(TDRCaptureOption tco)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == tco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(tco);
            }
        }

        public void visit(ImmediateCaptureOption ico)
        {
            if (!(_rejectedCaptureOptions.Find(
                    (ICaptureOption ro) =>
                    { return ro.GetType() == ico.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(ico);
            }
        }

        /// <summary>
        /// Works like the overloads above: a BurnARMCaptureOption in the reject list keeps every
        /// BurnARMCaptureOption out.
        /// </summary>
        public void visit(BurnARMCaptureOption baco)
        {
            if (!(_rejectedCaptureOptions.Find(
                (ICaptureOption ro) =>
                { return ro.GetType() == baco.GetType(); }) != null))
            {
                _collectedCaptureOptions.Add(baco);
            }
        }
    }
}
