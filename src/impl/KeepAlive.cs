/*
 * Drives periodic keep-alive notifications. KeepAliveState holds a mode and two intervals in
 * seconds. Start turns that mode into zero, one or two System.Threading.Timer instances. On each
 * tick a timer builds a fresh KeepAliveState tagged SEND or RECV, copies the configured intervals
 * into it and passes it to the one callback given to the constructor, on a thread-pool thread.
 * Stop disposes whichever timers Start created.
 */
using System;
using System.Threading;
namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Holds the mode and the send and receive intervals. With one argument the constructors set
    /// both intervals to 30 seconds; with two, sending and receiving share the given interval.
    /// </summary>
    class KeepAliveState
    {
        private KeepAliveType aliveType;
        private int recvInterval;
        private int sendInterval;

        internal KeepAliveType Type
        {
            get { return aliveType; }
            set { aliveType = value; }
        }
        public int RecvInterval
        {
            get { return recvInterval; }
            set { recvInterval = value; }
        }
        public int SendInterval
        {
            get { return sendInterval; }
            set { sendInterval = value; }
        }
        public KeepAliveState(KeepAliveType Type)
            : this(Type, 30)
        {
        }
        public KeepAliveState(KeepAliveType Type, int interval)
            : this(Type, interval, interval)
        {
            
        }
        public KeepAliveState(KeepAliveType Type,int sendinterval,int recvInterval)
        {
            this.aliveType = Type;
            this.sendInterval = sendinterval;
            this.recvInterval = recvInterval;
        }
    }

    class KeepAlive
    {
        
        Timer keepAliveSendTimer;
        Timer keepAliveRecvTimer;
        TimerCallback keepAliveCallBack;
        KeepAliveState keepAliveState;
        public KeepAlive(KeepAliveState state, TimerCallback CallBack)
        {
            keepAliveState = state;
            keepAliveCallBack = CallBack;
        }
        public void Start()
        {
            if (keepAliveState != null)
            {
                // SEND, RECV and SENDRECV start timers. KEEPALIVE_NONE and any other Type value
                // start none, and a null state does nothing at all.
                switch (keepAliveState.Type)
                {
                    case KeepAliveType.KEEPALIVE_NONE:
                        break;
                    case KeepAliveType.KEEPALIVE_SEND:
                        {
                            StartKeepAliveSendTimer();
                        }
                        break;
                    case KeepAliveType.KEEPALIVE_RECV:
                        {
                            StartKeepAliveRecvTimer();
                        }
                        break;
                    case KeepAliveType.KEEPALIVE_SENDRECV:
                        {
                            StartKeepAliveSendTimer();
                            StartKeepAliveRecvTimer();
                        }
                        break;
                }
            }

        }


        /// <summary>
        /// The timer's state argument is ignored. The callback gets a new KeepAliveState whose Type
        /// says the receive timer fired, so one callback can tell the two timers apart.
        /// </summary>
        void KeepAliveRecvCallBack(object sate)
        {

            if (keepAliveCallBack != null)
            {
                KeepAliveState alivestate = new KeepAliveState(KeepAliveType.KEEPALIVE_RECV,
                    keepAliveState.SendInterval,
                    keepAliveState.RecvInterval);
                keepAliveCallBack(alivestate);
            }
        }


        void KeepAliveSendCallBack(object sate)
        {
            if (keepAliveCallBack != null)
            {
                KeepAliveState alivestate = new KeepAliveState(KeepAliveType.KEEPALIVE_SEND,
                    keepAliveState.SendInterval,
                    keepAliveState.RecvInterval);
                keepAliveCallBack(alivestate);
            }
        }
        void StartKeepAliveRecvTimer()
        {
            // The timer is created disarmed and then armed with Change. An interval of 30 gives a
            // first tick after 30000 ms and then one every 30000 ms.
            keepAliveRecvTimer = new Timer(new TimerCallback(KeepAliveRecvCallBack), this, Timeout.Infinite, Timeout.Infinite);
            keepAliveRecvTimer.Change(keepAliveState.RecvInterval * 1000, keepAliveState.RecvInterval * 1000);
        }
        void StartKeepAliveSendTimer()
        {
            keepAliveSendTimer = new Timer(new TimerCallback(KeepAliveSendCallBack), this, Timeout.Infinite, Timeout.Infinite);
            // The send timer's first tick waits twice the interval: with 30 it first fires after
            // 60000 ms and then every 30000 ms.
            keepAliveSendTimer.Change((keepAliveState.SendInterval * 1000)*2, keepAliveState.SendInterval * 1000);
        }
        public void Stop()
        {
            if (keepAliveRecvTimer != null)
                keepAliveRecvTimer.Dispose();
            if (keepAliveSendTimer != null)
                keepAliveSendTimer.Dispose();
        }
    }
}
