/*
 * Read-write lock that favors writers. A reader may enter only when no writer holds the lock and
 * none is waiting; a writer may enter only when neither a writer nor any reader holds it. The
 * outer instance's monitor guards the counters, while ReadLock and WriteLock each own a separate
 * monitor that blocked threads wait on. A failed first attempt registers the thread as waiting.
 * unlock asks the outer instance which group to wake, and the wake-up is sent through that group's
 * monitor after the outer monitor is released.
 */
using System;

namespace Talrotrolp.Bravelor.impl.compat.util.concurrent.locks
{
	class JaltetraReentrantReadWriteLock
	{
		/// <summary>
		/// These counters and the writer thread are read and changed only while the outer
		/// instance's monitor is held.
		/// </summary>
		protected internal long d_activeReaders = 0;
		protected internal System.Threading.Thread d_activeWriter = null;
		protected internal long d_numWaitingReaders = 0;
		protected internal long d_numWaitingWriters = 0;
		protected internal readonly ReadLock d_readLock;
		protected internal readonly WriteLock d_writeLock;
		
		public JaltetraReentrantReadWriteLock()
		{
			d_readLock = new ReadLock(this);
			d_writeLock = new WriteLock(this);
		}
		
		public WriteLock writeLock()
		{
			return d_writeLock;
		}

        public ReadLock readLock()
        {
            return d_readLock;
        }

        protected internal void cancelledWaitingReader()
        {
            lock (this)
            {
                --d_numWaitingReaders;
            }
        }

        protected internal void cancelledWaitingWriter()
        {
            lock (this)
            {
                --d_numWaitingWriters;
            }
        }

		/// <summary>
		/// The caller must hold the outer monitor. A single pending writer is enough to hold back
		/// new readers, which keeps a steady stream of readers from starving writers.
		/// </summary>
		protected internal bool allowReader()
		{
			return d_activeWriter == null && d_numWaitingWriters == 0;
		}
		
		protected internal bool startRead()
		{
			bool retval; 
			lock (this)
			{
				bool allowRead = allowReader();
				if (allowRead)
					++d_activeReaders;
				retval = allowRead;
			}

            return retval;
		}
		
		protected internal bool startWrite()
		{
			bool retval;
			lock (this)
			{
				bool allowWrite = (d_activeWriter == null && d_activeReaders == 0);
				if (allowWrite)
					d_activeWriter = System.Threading.Thread.CurrentThread;
				retval = allowWrite;
			}

            return retval;
        }

        /// <summary>
        /// A failed attempt counts the thread as waiting. The matching FromWaitingReader call
        /// removes that count only on success, and cancelledWaitingReader removes it on timeout.
        /// </summary>
        protected internal bool startReadFromNewReader()
        {
            bool retval;
            lock (this)
            {
                bool pass = startRead();
                if (!pass)
                    ++d_numWaitingReaders;
                retval = pass;
            }
            return retval;
        }

        protected internal bool startWriteFromNewWriter()
        {
            bool retval;
            lock (this)
            {
                bool pass = startWrite();
                if (!pass)
                    ++d_numWaitingWriters;
                retval = pass;
            }
            return retval;
        }

        protected internal bool startReadFromWaitingReader()
        {
            bool retval;
            lock (this)
            {
                bool pass = startRead();
                if (pass)
                    --d_numWaitingReaders;
                retval = pass;
            }
            return retval;
        }

		protected internal bool startWriteFromWaitingWriter()
		{
			bool retval;
			lock (this)
			{
				bool pass = startWrite();
				if (pass)
					--d_numWaitingWriters;
				retval = pass;
			}
			return retval;
		}
		
		/// <summary>
		/// Only the last reader out wakes anyone, and only when a writer waits. With 2 readers
		/// active and a writer waiting, the first endRead returns null and the second returns
		/// d_writeLock.
		/// </summary>
		protected internal Signaller endRead()
		{
			Signaller retSignaller;
			lock (this)
			{
				if (--d_activeReaders == 0 && d_numWaitingWriters > 0)
				{
					retSignaller = d_writeLock; 
				}
				else
				{
					retSignaller = null;
				}
			}
			return retSignaller;
		}
		
		/// <summary>
		/// Waiting readers are chosen only when allowReader also holds, which needs no waiting
		/// writers. With 2 readers and 1 writer waiting, allowReader is false and d_writeLock is
		/// returned, so writers keep priority.
		/// </summary>
		protected internal Signaller endWrite()
		{
			Signaller retSignaller;
			lock (this)
			{
				d_activeWriter = null;
				if (d_numWaitingReaders > 0 && allowReader())
				{
					retSignaller = d_readLock; 
				}
				else
				{
					if (d_numWaitingWriters > 0)
					{
						retSignaller = d_writeLock; 
					} 
					else
					{
						retSignaller = null;
					}
				}
			}
			return retSignaller;
		}
		
		/// <summary>
		/// Lets endRead and endWrite return which group to wake, so the caller can signal after
		/// leaving the outer monitor.
		/// </summary>
		public abstract class Signaller
		{
            internal abstract void signalWaiters();
		}
		
		public class ReadLock:Signaller
		{
			private JaltetraReentrantReadWriteLock enclosingInstance;

			public ReadLock(JaltetraReentrantReadWriteLock enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}

			private void  InitBlock(JaltetraReentrantReadWriteLock enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

            public JaltetraReentrantReadWriteLock Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// The thread holds this object's monitor from its first attempt until Monitor.Wait
			/// releases it. signalWaiters needs the same monitor, so its pulse cannot slip in
			/// between and be lost. After each wake-up the thread retries as a waiting reader; an
			/// interrupt is swallowed and the thread waits again.
			/// </summary>
			public void lock_Renamed()
			{
				lock(this)
				{
					if (!Enclosing_Instance.startReadFromNewReader())
					{
						for (; ; )
						{
							try
							{
								System.Threading.Monitor.Wait(this);
                                if (Enclosing_Instance.startReadFromWaitingReader())
									return ;
							}
							catch (System.Threading.ThreadInterruptedException)
							{
							}
						}
					}
				}
			}

            public void unlock()
            {
                Signaller s = Enclosing_Instance.endRead();
                if (s != null)
                    s.signalWaiters();
            }
            /// <summary>
            /// PulseAll, because any number of readers may enter together once no writer is active
            /// or waiting.
            /// </summary>
            internal override void signalWaiters()
            {
                lock(this) {
                    System.Threading.Monitor.PulseAll(this);
                }
            }

            /// <summary>
            /// A msecs of zero or less makes one attempt without joining the waiting count.
            /// Otherwise the remaining time is recomputed from elapsed wall-clock milliseconds
            /// after each wake-up: with 500 ms and a wake after 200 ms, the next wait is 300 ms,
            /// and the loop ends once it reaches zero.
            /// </summary>
            public bool tryLock(long msecs)
            {
                lock (this)
                {
                    if (msecs <= 0)
                    {
                        return Enclosing_Instance.startRead();
                    }

                    if (Enclosing_Instance.startReadFromNewReader())
                    {
                        return true;
                    }

                    long waitTime = msecs;
                    long start = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                    for (; ; )
                    {
                        try
                        {
                            System.Threading.Monitor.Wait(this, System.TimeSpan.FromMilliseconds(waitTime));
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                        }

                        if (Enclosing_Instance.startReadFromWaitingReader())
                        {
                            return true;
                        }

                        waitTime = msecs - ((System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start);
                        if (waitTime <= 0)
                            break;
                    }

                    // On timeout the thread leaves the waiting count; waiting writers are then
                    // signalled outside this monitor.
                    Enclosing_Instance.cancelledWaitingReader();
                }

                Enclosing_Instance.d_writeLock.signalWaiters();
                return false;
            }
		}
		
		public class WriteLock:Signaller
		{
			private JaltetraReentrantReadWriteLock enclosingInstance;
			public JaltetraReentrantReadWriteLock Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public WriteLock(JaltetraReentrantReadWriteLock enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(JaltetraReentrantReadWriteLock enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

            /// <summary>
            /// Same wait protocol as ReadLock.lock_Renamed, but on the WriteLock monitor and the
            /// waiting-writer count.
            /// </summary>
            public void lock_Renamed()
            {
                lock (this)
                {
                    if (!Enclosing_Instance.startWriteFromNewWriter())
                    {
                        for (; ; )
                        {
                            try
                            {
                                System.Threading.Monitor.Wait(this);
                                if (Enclosing_Instance.startWriteFromWaitingWriter())
                                    return;
                            }
                            catch (System.Threading.ThreadInterruptedException)
                            {
                            }
                        }
                    }
                }
            }

            public void unlock()
            {
                Signaller s = Enclosing_Instance.endWrite();
                if (s != null)
                    s.signalWaiters();
            }
            internal override void signalWaiters()
            {
                lock (this)
                {
                    // Pulse wakes a single writer, since only one writer can hold the lock at a
                    // time.
                    System.Threading.Monitor.Pulse(this);
                }
            }

            public bool tryLock(long msecs)
            {
                lock (this)
                {
                    if (msecs <= 0)
                    {
                        return Enclosing_Instance.startWrite();
                    }

                    if (Enclosing_Instance.startWriteFromNewWriter())
                    {
                        return true;
                    }

                    long waitTime = msecs;
                    long start = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    for (; ; )
                    {
                        try
                        {
                            System.Threading.Monitor.Wait(this, TimeSpan.FromMilliseconds(waitTime));
                        }
                        catch (System.Threading.ThreadInterruptedException)
                        {
                        }

                        if (Enclosing_Instance.startWriteFromWaitingWriter())
                        {
                            return true;
                        }
                        waitTime = msecs - ((System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start);
                        if (waitTime <= 0)
                            break;
                    }
                    // Dropping this writer's waiting count can make allowReader true again, so
                    // readers are signalled after leaving this monitor. The Pulse lets another
                    // waiting writer retry.
                    Enclosing_Instance.cancelledWaitingWriter();
                    System.Threading.Monitor.Pulse(this);
                }
                Enclosing_Instance.d_readLock.signalWaiters();
                return false;
            }
		}
	}
}
