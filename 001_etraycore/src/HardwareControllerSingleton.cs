/*
 * Lazily creates a single HardwareController through double-checked locking and runs its init
 * before any caller can see it. setInstance and makeNull replace or clear the shared instance, and
 * after makeNull the next getInstance builds a fresh controller.
 */
using System;

namespace etray_core
{
    public class HardwareControllerSingleton
    {
        private static readonly Object m_Lock = new Object();
        private static volatile HardwareController m_Instance = null;

        public static HardwareController getInstance()
        {
            // Once the instance is published, this unlocked check skips the lock; volatile makes
            // the published reference visible to other threads.
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        // init runs on a local variable before the field is assigned, so threads
                        // taking the unlocked fast path never get a controller that has not been
                        // initialized.
                        HardwareController hw = new HardwareController();
                        hw.init();
                        m_Instance = hw;
                    }
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// Used by Unittests for stubbing the instance
        /// </summary>
        /// <param name="hw"></param>
        public static void setInstance(HardwareController hw)
        {
            // Takes the same lock as creation, so a replacement cannot interleave with a creation
            // in progress.
            lock (m_Lock)
            {
                m_Instance = hw;
            }
        }

        /// <summary>
        /// Make current instance null
        /// used by testcases
        /// </summary>
        public static void makeNull()
        {
            m_Instance = null;
        }
    }
}
