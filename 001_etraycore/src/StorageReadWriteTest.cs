using System;
using System.Diagnostics;
using System.IO;

namespace etray_core
{
    /// <summary>
    /// Read/write test of a storage medium (microSD card, USB stick): writes a file with a known
    /// pattern into the given folder, reads it back, compares every byte and deletes it again.
    /// run() is meant for a worker thread; the screen polls Finished and then reads the result.
    /// </summary>
    public class StorageReadWriteTest
    {
        /// <summary>
        /// Size of the test file, large enough to give a meaningful transfer rate.
        /// </summary>
        public const int TEST_FILE_SIZE = 1024 * 1024;

        private const string TEST_FILE_NAME = "etray_rw_test.tmp";

        private readonly string directory;
        private volatile bool finished = false;

        public StorageReadWriteTest(string directory)
        {
            this.directory = directory;
        }

        public bool Finished { get { return finished; } }

        public bool Passed { get; private set; }

        /// <summary>
        /// Why the test failed; empty when it passed.
        /// </summary>
        public string ErrorText { get; private set; }

        /// <summary>
        /// Transfer rates in kB/s, 0 when the step did not complete.
        /// </summary>
        public double WriteKBytesPerSecond { get; private set; }

        public double ReadKBytesPerSecond { get; private set; }

        /// <summary>
        /// The result as the test screens show it: a headline, then the rates or the error.
        /// </summary>
        public string ResultText { get { return Passed ? "Test passed" : "Test FAILED"; } }

        public string ResultDetails
        {
            get
            {
                return Passed ? String.Format("write {0:0} kB/s, read {1:0} kB/s", WriteKBytesPerSecond, ReadKBytesPerSecond) : ErrorText;
            }
        }

        public void run()
        {
            string file = Path.Combine(directory, TEST_FILE_NAME);
            try
            {
                byte[] pattern = new byte[TEST_FILE_SIZE];
                // A position dependent pattern finds swapped or repeated blocks as well as wrong
                // bytes.
                for (int i = 0; i < pattern.Length; i++)
                {
                    pattern[i] = (byte) ((i * 31 + (i >> 8)) & 0xFF);
                }

                Stopwatch watch = Stopwatch.StartNew();
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(pattern, 0, pattern.Length);
                    fs.Flush();
                }
                watch.Stop();
                WriteKBytesPerSecond = kBytesPerSecond(pattern.Length, watch.Elapsed);

                byte[] readBack = new byte[pattern.Length];
                watch = Stopwatch.StartNew();
                int total = 0;
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    int n;
                    while (total < readBack.Length && (n = fs.Read(readBack, total, readBack.Length - total)) > 0)
                    {
                        total += n;
                    }
                }
                watch.Stop();
                ReadKBytesPerSecond = kBytesPerSecond(total, watch.Elapsed);

                if (total != pattern.Length)
                {
                    fail(String.Format("read {0} of {1} bytes", total, pattern.Length));
                    return;
                }
                for (int i = 0; i < pattern.Length; i++)
                {
                    if (pattern[i] != readBack[i])
                    {
                        fail(String.Format("data mismatch at byte {0}", i));
                        return;
                    }
                }

                Passed = true;
                ErrorText = "";
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                fail(e.Message);
            }
            finally
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    TraceMonitor.LogException(e);
                }
                finished = true;
            }
        }

        private void fail(string text)
        {
            Passed = false;
            ErrorText = text;
        }

        private static double kBytesPerSecond(int bytes, TimeSpan elapsed)
        {
            double seconds = Math.Max(elapsed.TotalSeconds, 0.001);
            return bytes / 1024.0 / seconds;
        }
    }
}
