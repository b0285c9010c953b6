using System;
using System.Threading;
using System.Windows.Forms;

namespace etray.tests
{
    /// <summary>
    /// Waits for what a test checks: runs the message loop (the program's timers) and the step, if
    /// one is given, until the condition holds. It gives up after a minute, which only a broken job
    /// reaches.
    /// </summary>
    internal static class Poll
    {
        public static bool Until(Func<bool> condition, Action step = null)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                if (step != null)
                {
                    step();
                }
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
