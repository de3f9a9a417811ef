/*
 * Provides a lock across threads and processes: a monitor on this instance guards threads, and a
 * lock file opened unshared with DeleteOnClose guards other processes. acquire takes the monitor
 * first, then polls for the file every 100 ms. release closes the file, which deletes it, and then
 * exits the monitor, which must happen on the thread whose acquire returned true.
 */
using System;
using System.Threading;
using System.IO;

namespace Talrotrolp.Bravelor.impl.infr.util
{
    class InterprocessMutex
    {
        private const int POLL_TIME_OUT = 100;

        private string d_lockFileName;
        private FileStream d_lockFile;

        public InterprocessMutex(string tempDir, string lockName)
        {
            // Plain concatenation, so tempDir must end with a path separator for the file to land
            // inside it.
            this.d_lockFileName = tempDir + lockName + ".lck";
        }
        public bool acquire()
        {
            return acquire(-1);
        }

        /// <summary>
        /// -1 waits without limit at both stages; the monitor wait and the file-polling clock are
        /// timed separately, so a finite timeout can be spent twice.
        /// </summary>
        public bool acquire(int timeoutMilliSec)
        {
            if (!Monitor.TryEnter(this, timeoutMilliSec))
            {
                return false;
            }

            DateTime detectStartTimeStamp = DateTime.Now;

            while (true)
            {
                try
                {
                    this.d_lockFile = File.Create(d_lockFileName, 1, FileOptions.DeleteOnClose);
                }
                catch (Exception)
                {
                }
                if (this.d_lockFile != null)
                {
                    break;
                }

                // no timeout case
                if (timeoutMilliSec == -1)
                {
                    Thread.Sleep(POLL_TIME_OUT);
                    continue;
                }

                TimeSpan detectionPeriod = DateTime.Now - detectStartTimeStamp;
                int elapsed = (int)detectionPeriod.TotalMilliseconds;

                // On timeout the monitor is exited before returning false, so a failed acquire
                // needs no release.
                if (elapsed >= timeoutMilliSec)
                {
                    // We've try our best
                    Monitor.Exit(this);
                    return false;
                }

                // Sleeps are capped by the time left: with a 250 ms timeout and 230 ms elapsed,
                // remaining is 20, so the thread sleeps 20 ms and the next check returns false.
                int remaining = timeoutMilliSec - elapsed;

                if (remaining > POLL_TIME_OUT)
                {
                    Thread.Sleep(POLL_TIME_OUT);
                }
                else
                {
                    Thread.Sleep(remaining);
                }
            }

            return true;
        }

        /// <summary>
        /// Monitor.Exit throws if the calling thread does not hold the monitor, so call this only
        /// after a successful acquire on the same thread.
        /// </summary>
        public void release()
        {
            if (null != this.d_lockFile)
            {
                d_lockFile.Close();
                this.d_lockFile = null;
            }

            Monitor.Exit(this);
        }
    }
}
