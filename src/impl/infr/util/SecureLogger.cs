/*
 * Writes log records to a rolling file from one background thread, so callers of log() only queue
 * a message and never format or write it. log() stamps each message with a running sequence number
 * and wakes the thread. The thread drains the whole queue under the lock. It then formats each
 * record, passes it through HashAuthentication and Base64-encodes it outside the lock before
 * appending. Each logger picks a random session id that appears in every record it writes.
 */
namespace Talrotrolp.Bravelor.impl.infr.util
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Diagnostics;
    using System.Collections.Generic;

    class SecureLogger
    {
        public SecureLogger(string serviceName, ServiceLoggingInfo loggingInfo)
        {
            // HASH_KEY is static and is rewritten in place, each byte XORed with the one after it,
            // so the change is shared by every logger created afterwards.
            if (HASH_KEY[0] == 17) // first time used
            {
                for (int i = 0; i < HASH_KEY.Length - 1; ++i) 
                {
                    HASH_KEY[i] ^= HASH_KEY[i+1];
                }
            }
            d_encryptor = new HashAuthentication(HASH_KEY);
            // The appender is given one more than the configured number of backups.
            d_logFile = new RollingOverFileAppender(serviceName, 
                                                    loggingInfo.loggingFilePath(), 
                                                    loggingInfo.rotationLogFileSize(),
                                                    loggingInfo.rotationMaxNumBackups() + 1);
            d_currentSequenceNum = 0;
            d_msgQueue = new Queue<Message>();
            Random random = new Random();
            d_sessionId = random.Next();
            
            d_thread = new Thread(loggingThread);
            // A background thread does not keep the process alive, so records still queued at exit
            // may never be written.
            d_thread.IsBackground = true;
            d_thread.Start();
        }

        public void log(TraceLevel level, string msg, System.Exception e) {
            lock(this) {
                // When the queue holds 2^18 records the oldest is dropped, which leaves a gap in
                // the sequence numbers that get written.
                if (d_msgQueue.Count >= MAX_QUEUE_SIZE) {
                    d_msgQueue.Dequeue();
                }
                d_msgQueue.Enqueue(new Message(level, msg, e, d_currentSequenceNum++));
                System.Threading.Monitor.Pulse(this);
            }
        }

        public Thread thread() {
            return d_thread;
        }

        class Message {
            public string d_msg;
            public TraceLevel d_level;
            public Exception d_exception;
            public int d_sequenceNum;

            public Message(TraceLevel level, string msg, Exception exception, int sequenceNum) {
                d_level = level;
                d_msg = msg;
                d_exception = exception;
                d_sequenceNum = sequenceNum;
            }
        }

        private void loggingThread() {
            Message [] messageCopy = null;
            while (true) {
                lock (this) {
                    // If the thread wakes with nothing queued, the copy is empty and the loop goes
                    // back to waiting.
                    if (d_msgQueue.Count == 0) {
                        System.Threading.Monitor.Wait(this);
                    }                
                    messageCopy = d_msgQueue.ToArray();
                    d_msgQueue.Clear();                    
                }
                for (int i = 0; i < messageCopy.Length; ++i) 
                {
                    logMsg(messageCopy[i]);
                }
                messageCopy = null;
            }
        }

        /// <summary>
        /// Record layout: a millisecond timestamp, the session id and the sequence number on one
        /// line; then [LEVEL] and the message; then the exception text if there is one; then an
        /// empty line.
        /// </summary>
        private static string format(int sessionId, int sequenceNum, 
                              TraceLevel level, 
                              string msg, System.Exception e) {
            StringBuilder sb = new StringBuilder();
            sb.Append(System.DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss.fff"));
            sb.Append(" " + sessionId);
            sb.Append(" " + sequenceNum);
            sb.Append(s_lineSeparator);
            sb.Append("[");
            sb.Append(level.ToString());
            sb.Append("] ");
            sb.Append(msg);  
            sb.Append(s_lineSeparator);
            if (e != null) {
                sb.Append(e.ToString());
                sb.Append(s_lineSeparator);
            }
            sb.Append(s_lineSeparator);
            return sb.ToString();
        }

        private void logMsg(Message msg) {
            string formattedMsg = format(d_sessionId,
                                         msg.d_sequenceNum, 
                                         msg.d_level, 
                                         msg.d_msg,
                                         msg.d_exception);
            byte[] encryptedData = d_encryptor.encrypt(formattedMsg);
            byte[] encodedToBytes = Encoding.UTF8.GetBytes(Convert.ToBase64String(encryptedData));
            // Takes the same monitor as log(), so producers wait while a record is being appended.
            lock (this) {
                d_logFile.append(encodedToBytes);
            }
        }

        const int MAX_QUEUE_SIZE = 262144; // 2^18

        int d_sessionId;
        int d_currentSequenceNum;
        JaltetraEncryptor d_encryptor;
        RollingOverFileAppender d_logFile;
        Queue<Message> d_msgQueue;
        Thread d_thread;

        // placeholder: supply the 16-byte log hash key
        static readonly byte [] HASH_KEY = new byte[16];
        public const string s_lineSeparator = "\r\n";
    }
}
