/*
 * Appends raw bytes to a log file through C runtime descriptors and keeps the file's size bounded
 * by shifting older contents into numbered backups. The constructor opens folder plus name plus
 * .log once, in append mode, and append reuses that descriptor for every write. Before each write,
 * append measures the file. If it is over the limit, rollOver shifts the backup chain and
 * truncates the live file, and if it is still over the limit afterwards the text is dropped.
 * append catches every exception, so a failed write does not reach its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Talrotrolp.Bravelor.impl.infr.util
{
    // Class used for writing into the log file.
    // It will be rotated over, under a mutex, if the log file is too big.
    class RollingOverFileAppender
    {
        const int _O_RDONLY = 0x0000;   // open for reading only
        const int _O_WRONLY = 0x0001;   // open for writing only
        const int _O_APPEND = 0x0008;   // writes done at eof
        const int _O_CREAT  = 0x0100;   // create and open file
        const int _O_TRUNC  = 0x0200;   // open and truncate
        const int _O_BINARY = 0x8000;   // file mode is binary (untranslated)
        const int _S_IREAD  = 0x0100;   // read permission, owner
        const int _S_IWRITE = 0x0080;   // write permission, owner

        /// <summary>
        /// Origin code for _lseek meaning the offset counts from the end of the file.
        /// </summary>
        const int SEEK_END = 2;

        // Log file folder
        string d_logFileFolder;

        // Maximum file size
        int d_maxFileSize;

        // Maximum backup file index
        int d_maxBackupIndex;

        // Mutex
        InterprocessMutex d_mutex;

        // log file name
        string d_logFileName;

        /// <summary>
        /// Descriptor returned by _open, or -1 when opening failed; the same descriptor serves all
        /// writes and size checks.
        /// </summary>
        int d_fileHandler;

        [DllImport("msvcrt.dll")]
        public static extern int _open(String c,int flag ,int pmode);

        [DllImport("msvcrt.dll")]
        public static extern int _write(int fd, byte[] buffer, uint count);

        [DllImport("msvcrt.dll")]
        public static extern int _lseek(int fd, int offset, int origin);

        [DllImport("msvcrt.dll")]
        public static extern int _close(int fd);

        public RollingOverFileAppender(String serviceName
                                      ,String logFileFolder
                                      ,int maxFileSize
                                      ,int maxBackupIndex)
        {
            d_logFileFolder = logFileFolder;
            d_maxFileSize = maxFileSize;
            d_maxBackupIndex = maxBackupIndex;
            // Slashes become underscores so the service name forms a single file name. The folder
            // is concatenated without a separator, so it must already end in one.
            d_logFileName = serviceName.Replace('/', '_');
            d_mutex = new InterprocessMutex(d_logFileFolder, d_logFileName);

            try {
                d_fileHandler = _open(d_logFileFolder + d_logFileName + ".log"
                                                 , _O_WRONLY + _O_APPEND + _O_BINARY + _O_CREAT
                                                 , _S_IWRITE);
            }
            catch (Exception) { }
        }

        public void append(byte[] text)
        {
            try
            {
                // An open failure leaves -1 here, and every later append then returns without
                // writing.
                if (d_fileHandler == -1)
                {
                    return;
                }

                if (needRollOver())
                {
                    rollOver();
                }

                // Still too big means rollOver did not truncate, for example because the mutex was
                // not acquired, so the text is discarded rather than growing the file.
                if (needRollOver())
                {
                    // give up.
                    return;
                }

                _write(d_fileHandler, text, (uint)text.Length);
            }
            catch (Exception) { }
        }

        private String getLogFileName(int backupIndex)
        {
            if (backupIndex == 0)
            {
                return d_logFileFolder + d_logFileName + ".log";
            }
            else
            {
                return d_logFileFolder + d_logFileName + ".log." + backupIndex;
            }
        }

        private bool needRollOver()
        {
            try
            {
                // Seeking to the end returns the file length. For example, 1,050 bytes against a
                // limit of 1,000 gives true, while an equal size does not roll over. An error
                // result of -1 gives false.
                int lsize = _lseek(d_fileHandler, 0, SEEK_END);
                return lsize > d_maxFileSize;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void rollOver()
        {
            if (!d_mutex.acquire())
            {
                return;
            }

            // Checked again under the mutex because another process sharing the file may already
            // have rolled it over while this one waited.
            if(!needRollOver())
            {
                d_mutex.release();
                return;
            }

            List<int> fileIndexToRoll = new List<int>();
            // Collects consecutive existing files from index 0 up to maxBackupIndex - 2, stopping
            // at the first gap. With maxBackupIndex 3, .log and .log.1 shift up, so .log.2 becomes
            // the oldest kept. With 1 or less, nothing is kept and the file is only truncated.
            for (int i = 0; i < d_maxBackupIndex - 1; i++)
            {
                try
                {
                    if (File.Exists(getLogFileName(i)))
                    {
                        fileIndexToRoll.Add(i);
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception) { }
            }

            // Walks from the highest index down so each move goes into a slot already emptied,
            // deleting any file in the target slot first.
            for (int i = fileIndexToRoll.Count - 1; i >= 0; i--)
            {
                int fileIndex = fileIndexToRoll[i];
                try
                {
                    if (fileIndex != 0)
                    {
                        File.Delete(getLogFileName(fileIndex + 1));
                        File.Move(getLogFileName(fileIndex), getLogFileName(fileIndex + 1));
                    }
                    else
                    {
                        // The live file is copied, not moved, since it is still open through
                        // d_fileHandler.
                        File.Copy(getLogFileName(fileIndex), getLogFileName(fileIndex + 1), true);
                    }
                }
                catch (Exception) { }
            }

            try
            {
                // Opening with _O_TRUNC empties the live file. Writes through d_fileHandler, which
                // is in append mode, then land at the new end.
                int fd = _open(getLogFileName(0)
                                                , _O_WRONLY + _O_APPEND + _O_CREAT + _O_TRUNC + _O_BINARY
                                                , _S_IWRITE);
                if (fd != -1)
                {
                    _close(fd);
                }
            }
            catch (Exception) { }

            d_mutex.release();
        }
    }
}
