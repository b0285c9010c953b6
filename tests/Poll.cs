using System;
using System.Threading;
using System.Windows.Forms;

namespace etray.tests
{
    /// <summary>
    /// Waits for what a test checks, asking the condition once a round until it holds. It gives up
    /// after a minute, which only a broken job reaches.
    /// </summary>
    internal static class Poll
    {
        /// <summary>
        /// Runs the message loop (the program's timers) and the step, if one is given, between
        /// the asks: for tests that own the program's windows and timers.
        /// </summary>
        public static bool Until(Func<bool> condition, Action step = null)
        {
            return Wait(condition, delegate
            {
                Application.DoEvents();
                if (step != null)
                {
                    step();
                }
            });
        }

        /// <summary>
        /// For a condition that other threads bring about: the message loop is left alone, as a
        /// test that runs beside the window tests must not pump it.
        /// </summary>
        public static bool ForThreads(Func<bool> condition)
        {
            return Wait(condition, delegate { });
        }

        private static bool Wait(Func<bool> condition, Action step)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                step();
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
