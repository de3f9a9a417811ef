/*
 * Runs one session over a channel: start arms keep-alive timers and issues a read of 8 header
 * bytes, and readCallback then frames each packet from that header before dispatching it. Version
 * 1 packets are decoded into a MessageProlog, where alive requests are answered, alive responses
 * cancel the pending timeout and every other message goes to the abstract messageCallback. Two
 * keep-alive schemes exist and the constructor picks one: periodic Timers that watch send and
 * receive flags, or an inactivity check that sends numbered ALIVE_REQUEST messages and waits for
 * the matching response. Read and write paths share state with timer callbacks only through the
 * volatile activity flags and two locks.
 */
using System;
using System.IO;
using System.Threading;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
    /// <summary>
    /// A negotiated session on a channel: frames V1 packets by their first 8 bytes, answers the
    /// peer's ALIVE_REQUEST, runs the keep-alive timers and hands every other message to
    /// messageCallback.
    /// </summary>
    internal abstract class ApiSession : Session
    {
        /// <summary>
        /// Size of the fixed packet header: one version byte, one reserved byte, a two-byte header
        /// size and a four-byte total packet size.
        /// </summary>
        private const int VERSION_N_LENGTH_NUM_BYTES = 8;
        private const int PROTOCOL_VERSION_1 = 1;
        private const int OPTION_TYPE_TIMESTAMP = 22;
        /// <summary>
        /// Guards the two ITimerEventManager handles, the request counter and the retry count; the
        /// Timer fields are guarded by locking this instead.
        /// </summary>
        private object d_lock = new object();
        private ICbChannel d_channel;

        /// <summary>
        /// Set by every successful read and cleared by the keep-alive callbacks, so each timer
        /// period asks whether anything arrived since the last tick.
        /// </summary>
        private volatile bool d_kaRecvActivity;
        /// <summary>
        /// Set by sendMessage and cleared by the send timer, so a keep-alive is written only after
        /// a period with no outgoing traffic.
        /// </summary>
        private volatile bool d_kaSendActivity;
        private readonly KeepAliveMechanism d_kaType;
        private readonly int d_kaRecvInterval;
        private readonly int d_kaSendInterval;
        private Timer d_kaRecvTimer;
        private Timer d_kaSendTimer;

        private ITimerEventManager d_kaInactivityClockHandle;
        private ITimerEventManager d_kaResponseTimeoutClockHandle;

        private SessionInfo d_sessionInfo;
        /// <summary>
        /// Context id of the most recent ALIVE_REQUEST; only a response carrying this id cancels
        /// the response timeout.
        /// </summary>
        private long d_keepaliveCount;
        private AliveCheckConfig d_aliveCheckConfig;
        private bool d_peerSupportsAliveRequest;

        /// <summary>
        /// Counts timeouts without a response for the current request round; the inactivity check
        /// resets it to zero before the first request of a round.
        /// </summary>
        private int d_kaInactivityRetries = 0;
        private ITimeSource d_timeSource;
        private ITimerEventManagerFactory d_timerEventManagerFactory;
        /// <summary>
        /// Time of the last successful read, taken from d_timeSource; when there is no time source
        /// it keeps its construction value.
        /// </summary>
        private DateTime d_lastTickTime;

        private readonly Logger d_logger;

        /// <summary>
        /// Settings for the alive-request scheme, all in milliseconds except the retry count;
        /// startKeepAlive disables the scheme if any value is zero or negative.
        /// </summary>
        public class AliveCheckConfig
        {
            public int d_inactivityTime;
            public int d_aliveResponseTimeout;
            public int d_inactivityRetries;

            public AliveCheckConfig()
            {
                // default config
                d_inactivityTime = 15000;
                d_inactivityRetries = 1;
                d_aliveResponseTimeout = 5000;
            }
        };

        public enum KeepAliveMechanism
        {
            KEEPALIVE_NONE, KEEPALIVE_SEND, KEEPALIVE_RECV, KEEPALIVE_SENDRECV
        };

        /// <summary>
        /// Shared source of padding bytes; prepareOutput wraps a slice of it, so padding can never
        /// exceed 8 bytes.
        /// </summary>
        private static byte[] s_pad = new byte [VERSION_N_LENGTH_NUM_BYTES];

        /// <summary>
        /// Keep-alive disabled: the mechanism is NONE, d_aliveCheckConfig stays null and
        /// startKeepAlive returns without arming anything.
        /// </summary>
        public ApiSession(ICbChannel channel, SessionInfo sessionInfo, LoggerCreator loggerCreator)
        {
            d_channel = channel;
            d_kaType = KeepAliveMechanism.KEEPALIVE_NONE;
            d_kaRecvInterval = 0;
            d_kaSendInterval = 0;
            d_sessionInfo = sessionInfo;
            d_peerSupportsAliveRequest = false;
            d_timeSource = null;
            d_lastTickTime = System.DateTime.Now;
            d_logger = loggerCreator.Create(nameof(ApiSession));
        }

        /// <summary>
        /// Timer-based keep-alive; both intervals are in seconds and are multiplied by 1000 when
        /// the Timers are armed.
        /// </summary>
        public ApiSession(ICbChannel channel,
                          KeepAliveMechanism keepAliveMechanism,
                          int keepAliveSendIntervalSecs,
                          int keepAliveRecvIntervalSecs,
                          SessionInfo sessionInfo,
                          LoggerCreator loggerCreator)
        {
            d_channel = channel;
            d_kaType = keepAliveMechanism;
            d_kaRecvInterval = keepAliveRecvIntervalSecs;
            d_kaSendInterval = keepAliveSendIntervalSecs;
            d_sessionInfo = sessionInfo;
            d_peerSupportsAliveRequest = false;
            d_timeSource = null;
            d_lastTickTime = System.DateTime.Now;
            d_logger = loggerCreator.Create(nameof(ApiSession));
        }

        /// <summary>
        /// Alive-request keep-alive: setting d_peerSupportsAliveRequest makes startKeepAlive use
        /// the inactivity clock, and d_kaType keeps its default NONE.
        /// </summary>
        public ApiSession(ICbChannel channel,
                          AliveCheckConfig aliveCheckConfig,
                          ITimeSource timeSource,
                          ITimerEventManagerFactory timerEventManagerFactory,
                          SessionInfo sessionInfo,
                          LoggerCreator loggerCreator)
        {
            d_channel = channel;
            d_aliveCheckConfig = aliveCheckConfig;
            d_sessionInfo = sessionInfo;
            d_peerSupportsAliveRequest = true;
            d_timeSource = timeSource;
            d_timerEventManagerFactory = timerEventManagerFactory;
            d_lastTickTime = System.DateTime.Now;
            d_logger = loggerCreator.Create(nameof(ApiSession));
        }

        public virtual ICbChannel channel()
        {
            return d_channel;
        }

        /// <summary>
        /// Arms keep-alive before the first read so the inactivity clock is already running when
        /// data arrives; returns -1 if the channel rejects the read request.
        /// </summary>
        public virtual int start()
        {
            startKeepAlive();
            ReadStatus status = d_channel.Read(VERSION_N_LENGTH_NUM_BYTES, readCallback);
            if (status != ReadStatus.Success)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Disposes the Timers under this and the clock handles under d_lock, the same locks their
        /// callbacks use, so a callback that runs late sees null and does not re-arm; then disposes
        /// the time source and closes the channel.
        /// </summary>
        public virtual int stop()
        {
            lock (this)
            {
                if (d_kaRecvTimer != null)
                {
                    d_kaRecvTimer.Dispose();
                    d_kaRecvTimer = null;
                }
                if (d_kaSendTimer != null)
                {
                    d_kaSendTimer.Dispose();
                    d_kaSendTimer = null;
                }
            }
            lock(this.d_lock)
            {
                if (d_kaResponseTimeoutClockHandle != null)
                {
                    d_kaResponseTimeoutClockHandle.Dispose();
                    d_kaResponseTimeoutClockHandle = null;
                }
                if (d_kaInactivityClockHandle != null)
                {
                    d_kaInactivityClockHandle.Dispose();
                    d_kaInactivityClockHandle = null;
                }
            }
            d_timeSource?.Dispose();
            channel().Close();
            return 0;
        }

        /// <summary>
        /// Serializes prolog and payload into one buffer array and writes it; the send-activity
        /// flag is set whatever the status, and a non-Success status is logged and thrown as
        /// IOException.
        /// </summary>
        public virtual void sendMessage(MessageProlog prolog,
                                        ByteBuffer[] payload,
                                        int highWaterMark)
        {
            if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                d_logger.Verbose("Sending message to {0}: {1}", d_channel.RemoteAddress(), prolog);
            }

            ByteBuffer[] message = prepareOutput(prolog, payload);
            WriteStatus status = d_channel.Write(message, highWaterMark);

            d_kaSendActivity = true;
            if (status != WriteStatus.Success)
            {
                d_logger.Error("Failed to send message");
                throw new IOException("Write failed, status = " + status);
            }
        }

        /// <summary>
        /// Streams an AliveV0Message into a fresh output stream, producing the buffers the send
        /// timer writes as its keep-alive.
        /// </summary>
        private ByteBuffer[] prepareOutput(AliveV0Message message)
        {
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            message.streamOut(output);
            return output.Reset();
        }

        /// <summary>
        /// Builds the outgoing buffer list as prolog buffers, then payload buffers, then one
        /// padding buffer if needed. For example, 1 prolog buffer, 2 payload buffers and 3 padding
        /// bytes give capacity 4, with the padding slice at index 3.
        /// </summary>
        private ByteBuffer[] prepareOutput(MessageProlog prolog,
                                           ByteBuffer[] payload)
        {
            // A failure while streaming the prolog is only logged, and whatever the stream holds
            // is still sent.
            ByteBufferOutputStream output = new ByteBufferOutputStream(128);
            try
            {
                prolog.streamOut(output);
            }
            catch (IOException e)
            {
                d_logger.Error("IOException in streaming out prolog", e);
            }

            ByteBuffer[] prologBuffers = output.Reset();
            int capacity = prologBuffers.Length +
                  (payload != null ? payload.Length : 0) + ((prolog.PaddingNumBytes == 0) ? 0 : 1);
            ByteBuffer[] buffers = new ByteBuffer[capacity];
            System.Array.Copy(prologBuffers, buffers, prologBuffers.Length);
            if (payload != null)
            {
                System.Array.Copy(payload, 0, buffers, prologBuffers.Length,
                        payload.Length);
            }
            if (prolog.PaddingNumBytes > 0)
            {
                buffers[capacity - 1] = ByteBuffer.Wrap(s_pad, 0,
                        prolog.PaddingNumBytes);
            }
            return buffers;
        }

        /// <summary>
        /// Completion handler for channel reads: it sets NumConsumed and NumNeeded to tell the
        /// channel how many bytes to take and how many to wait for before calling again.
        /// </summary>
        private void readCallback(ReadStatus readStatus,
                                  ReadCompletionStatus completionStatus,
                                  ByteBuffer data)
        {
            if (readStatus != ReadStatus.Success)
            {
                // Any read failure goes straight to messageCallback with no prolog or payload.
                messageCallback(readStatus, null, null);
                return;
            }

            d_kaRecvActivity = true;
            if (d_timeSource != null)
            {
                d_lastTickTime = d_timeSource.getDateTime();
            }

            // Default answer is to consume nothing and wait for a full header, used when fewer
            // than 8 bytes are buffered.
            completionStatus.NumConsumed = 0;
            completionStatus.NumNeeded = VERSION_N_LENGTH_NUM_BYTES;
            if (data.Remaining() < VERSION_N_LENGTH_NUM_BYTES)
            {
                return;
            }
            // Peeks the header and then restores the position, so the prolog decoder later reads
            // the packet from its first byte.
            int startPos = data.Position;
            byte versionNum = data.Get();
            // reserved byte
            data.Get();
            // header size
            data.GetShort();
            int totalSize = data.GetInt();
            data.SetPosition(startPos);

            // A total size below the header size could never make progress, so the session reports
            // the channel as Closed.
            if (totalSize < VERSION_N_LENGTH_NUM_BYTES)
            {
                d_logger.Error("Invalid packet size {0} from peer: {1}", totalSize, channel().RemoteAddress());
                messageCallback(ReadStatus.Closed, null, null);
                return;
            }

            // Packet incomplete: ask the channel to call back once totalSize bytes are buffered,
            // for example 8 buffered of a 120-byte packet sets NumNeeded to 120.
            if (data.Remaining() < totalSize)
            {
                completionStatus.NumNeeded = totalSize;
                return;
            }
            if (versionNum == PROTOCOL_VERSION_1)
            {
                processV1Packet(readStatus, completionStatus, data);
            }
            else
            {
                // Packets of any other version are skipped whole by consuming their declared size.
                completionStatus.NumConsumed = totalSize;
            }
        }

        /// <summary>
        /// Decodes a complete version 1 packet, routes it by message type, and then consumes
        /// PacketNumBytes from the prolog while asking for the next 8-byte header.
        /// </summary>
        private void processV1Packet(ReadStatus readStatus,
                                     ReadCompletionStatus completionStatus,
                                     ByteBuffer data)
        {
            ByteBufferInputStream input = new ByteBufferInputStream(data);
            MessageProlog prolog = new MessageProlog();
            try
            {
                prolog.streamIn(input);
            }
            catch (IOException e)
            {
                // A decode failure is logged and the partly filled prolog is still dispatched.
                d_logger.Error("Failed to stream in prolog!", e);
            }

            if (Logger.IsLoggable(System.Diagnostics.TraceLevel.Verbose))
            {
                d_logger.Verbose("Received message from {0}: {1}", d_channel.RemoteAddress(), prolog);
            }
            switch (prolog.MessageType)
            {
                case MessageType.ALIVE_REQUEST:
                {
                    if (keepAliveHealthCheckCallback())
                    {
                        // The received prolog is reused, so the response keeps the request's
                        // context id, which the sender matches in handleKeepAliveResponse.
                        sendAliveResponse(prolog);
                    }
                }
                break;

                case MessageType.ALIVE_RESPONSE:
                {
                    handleKeepAliveResponse(prolog);
                }
                break;

                default:
                {
                    // Application messages get the buffer positioned after the prolog by the input
                    // stream.
                    messageCallback(readStatus, prolog, data);
                }
                break;
            }
            completionStatus.NumConsumed = (int)prolog.PacketNumBytes;
            completionStatus.NumNeeded = VERSION_N_LENGTH_NUM_BYTES;
        }

        public int keepAliveRecvInterval()
        {
            return d_kaRecvInterval;
        }

        public int keepAliveSendInterval()
        {
            return d_kaSendInterval;
        }

        /// <summary>
        /// Consulted before answering an alive request and before writing a timer keep-alive; here
        /// it always returns true.
        /// </summary>
        public bool keepAliveHealthCheckCallback()
        {
            return true;
        }

        /// <summary>
        /// Reports a dead peer to the subclass as a DeadPeer read status; closing is left to
        /// messageCallback.
        /// </summary>
        private void keepAliveFailureCallback()
        {
            d_logger.Warning(" dead peer detected. closing connection from peer: {0}", channel().RemoteAddress());
            messageCallback(ReadStatus.DeadPeer, null, null);
        }

        /// <summary>
        /// Receive Timer tick: no read since the previous tick means the peer is dead, otherwise
        /// the flag is cleared for the next period.
        /// </summary>
        private void keepAliveRecvClockCB(Object state)
        {
            if (!d_kaRecvActivity)
            {
                keepAliveFailureCallback();
            }
            else
            {
                d_kaRecvActivity = false;
            }
            lock (this)
            {
                // Defensive: in case timer was cancelled and this
                // callback came through.
                if (d_kaRecvTimer != null)
                {
                    // The Timer is one-shot, so each tick re-arms it for another full interval,
                    // e.g. 30 seconds gives 30000 ms.
                    d_kaRecvTimer.Change(d_kaRecvInterval * 1000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Send Timer tick: writes a keep-alive only if nothing was sent in the last period,
        /// otherwise clears the flag.
        /// </summary>
        private void keepAliveSendClockCB(Object state)
        {
            if (!d_kaSendActivity)
            {
                if (keepAliveHealthCheckCallback())
                {
                    AliveV0Message message = new AliveV0Message();
                    WriteStatus status = d_channel.Write(prepareOutput(message));
                    d_logger.Verbose("keep-alive write status: {0}", status);
                }
            }
            else
            {
                d_kaSendActivity = false;
            }
            lock (this)
            {
                // Defensive: in case timer was cancelled and this
                // callback came through.
                if (d_kaSendTimer != null)
                {
                    d_kaSendTimer.Change(d_kaSendInterval * 1000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Logs the round trip from the echoed timestamp option if it decodes, then cancels the
        /// response timeout only if the context id matches the latest request.
        /// </summary>
        private void handleKeepAliveResponse(MessageProlog prolog)
        {
            d_logger.Verbose("Received Alive response from {0}", d_channel.RemoteAddress());
            RawOption option = prolog.FindRawOption(OPTION_TYPE_TIMESTAMP);
            MessageOptionTimeStamp timeStampOption = null;
            try
            {
                if (option != null)
                {
                    timeStampOption = new MessageOptionTimeStamp(option);
                }
            }
            catch (IOException e)
            {
                d_logger.Info("Can not stream in KeepAlive Response option {0} .. Ignoring", e);
                timeStampOption = null;
            }

            if (timeStampOption != null)
            {
                DateTime now = System.DateTime.Now;
                // The option holds DateTime ticks written by sendKeepAliveRequest, so the
                // difference is a tick count the TimeSpan turns into milliseconds.
                TimeSpan rtt = new TimeSpan(now.Ticks - timeStampOption.timeStamp());
                d_logger.Info("KeepAlive Request {0} RTT = {1}ms", prolog.ContextIdAsLong(), rtt.TotalMilliseconds);
            }

            lock (d_lock)
            {
                // A response to an older request, after a resend bumped the counter, leaves the
                // current timeout running.
                if (prolog.ContextIdAsLong() == d_keepaliveCount)
                {
                    if (d_kaResponseTimeoutClockHandle != null)
                    {
                        d_kaResponseTimeoutClockHandle.Dispose();
                        d_kaResponseTimeoutClockHandle = null;
                    }
                }
            }
        }

        /// <summary>
        /// Echoes the request prolog back with only the message type changed and no payload.
        /// </summary>
        private void sendAliveResponse(MessageProlog prolog)
        {
            prolog.MessageType = MessageType.ALIVE_RESPONSE;
            d_logger.Verbose("Sending KeepAlive Response to {0}", d_channel.RemoteAddress());
            WriteStatus status = d_channel.Write(prepareOutput(prolog, null));
            d_logger.Verbose("KeepAlive Response write status: {0}", status);
        }

        /// <summary>
        /// Response timeout fired: any read activity or a cancelled handle counts as alive;
        /// otherwise it resends until the retry count is reached, then reports a dead peer.
        /// </summary>
        private void keepAliveAliveTimeoutCB(Object state)
        {
            lock (d_lock)
            {
                // do we have a receive activity?
                if (d_kaRecvActivity || null == d_kaResponseTimeoutClockHandle)
                {
                    d_logger.Verbose("Receive activity from {0}. Channel's alive.", d_channel.RemoteAddress());
                    d_kaResponseTimeoutClockHandle = null;
                    return;
                }

                // With the default of 1 retry the first timeout makes the count 1, which is not
                // below 1, so the peer is declared dead at once; with 3, two resends happen before
                // failure.
                if (++d_kaInactivityRetries < d_aliveCheckConfig.d_inactivityRetries)
                {
                    d_logger.Warning("Resending KeepAlive Request #{0} to {1}", d_kaInactivityRetries, d_channel.RemoteAddress());
                    sendKeepAliveRequest();
                    return;
                }
            }
            // Called outside d_lock so messageCallback does not run while the lock is held.
            keepAliveFailureCallback();
        }

        /// <summary>
        /// Numbers the request, stamps it with the current ticks and arms a one-shot response
        /// timeout; callers hold d_lock, which protects the counter and the handle.
        /// </summary>
        private void sendKeepAliveRequest()
        {
            long count = ++d_keepaliveCount;
            DateTime now = System.DateTime.Now;
            MessageOption timeOption = new MessageOptionTimeStamp(now.Ticks);
            MessageProlog prolog = new MessageProlog();
            prolog.SetContextId(count);
            prolog.MessageType = MessageType.ALIVE_REQUEST;
            prolog.AppendOption(timeOption);
            WriteStatus status = d_channel.Write(prepareOutput(prolog, null));
            d_logger.Verbose("KeepAlive Request write status: {0}", status);

            long keepAliveTimeout = d_aliveCheckConfig.d_aliveResponseTimeout;
            d_kaResponseTimeoutClockHandle = d_timerEventManagerFactory.TimerEventManager(
                                               keepAliveAliveTimeoutCB,
                                               this,
                                               keepAliveTimeout,
                                               Timeout.Infinite);

            d_logger.Verbose("Waiting for KeepAlive Response from {0} for {1}ms", d_channel.RemoteAddress(), keepAliveTimeout);
        }

        /// <summary>
        /// Inactivity tick: recent reads clear the flag and cancel any pending wait; with no reads
        /// and no request in flight a new round of requests starts; a request already in flight is
        /// left to its timeout.
        /// </summary>
        private void keepAliveInactivityCheckCB(Object state)
        {
            lock (d_lock)
            {
                if (d_kaRecvActivity)
                {
                    if (d_kaResponseTimeoutClockHandle != null)
                    {
                        d_kaResponseTimeoutClockHandle.Dispose();
                        d_kaResponseTimeoutClockHandle = null;
                        d_logger.Verbose("Recent Read Activity in the last interval. Cancel wait for KeepAlive Response.");
                    }
                    else
                    {
                        d_logger.Verbose("Recent Read Activity in the last interval. No need to send KeepAlive Request.");
                    }
                    d_kaRecvActivity = false;
                }
                else if (null == d_kaResponseTimeoutClockHandle)
                {
                    d_kaInactivityRetries = 0;
                    d_logger.Info("Sending KeepAlive Request to {0}", d_channel.RemoteAddress());
                    sendKeepAliveRequest();
                }
                else
                {
                    d_logger.Verbose("Awaiting KeepAlive Response... Not sending another KeepAlive request");
                }
            }

            // Schedules the next check relative to the last read, e.g. 15000 ms inactivity and a
            // read 4000 ms ago give 11000 ms; a negative result falls back to the full interval.
            long nextInterval = d_aliveCheckConfig.d_inactivityTime
                                - (long)(DateTime.Now - d_lastTickTime).TotalMilliseconds;
            if (nextInterval < 0)
            {
                nextInterval = d_aliveCheckConfig.d_inactivityTime;
            }

            d_logger.Verbose("Rescheduling for {0}ms", nextInterval);

            d_kaInactivityClockHandle = d_timerEventManagerFactory.TimerEventManager(
                                         keepAliveInactivityCheckCB,
                                         this,
                                         nextInterval,
                                         Timeout.Infinite);
        }

        /// <summary>
        /// Chooses the keep-alive scheme fixed by the constructor; the alive-request scheme takes
        /// precedence and skips the Timer setup entirely.
        /// </summary>
        private void startKeepAlive()
        {
            if (d_peerSupportsAliveRequest)
            {
                if (d_aliveCheckConfig.d_inactivityTime <= 0
                    || d_aliveCheckConfig.d_aliveResponseTimeout <= 0
                    || d_aliveCheckConfig.d_inactivityRetries <= 0)
                {
                    return;
                }
                d_logger.Verbose("Scheduling inactivity clock every {0}ms", d_aliveCheckConfig.d_inactivityTime);
                d_kaInactivityClockHandle = d_timerEventManagerFactory.TimerEventManager(
                                            keepAliveInactivityCheckCB,
                                            this,
                                            d_aliveCheckConfig.d_inactivityTime,
                                            Timeout.Infinite);
                return;
            }

            if (d_kaType == KeepAliveMechanism.KEEPALIVE_NONE)
            {
                return;
            }

            if (d_kaType == KeepAliveMechanism.KEEPALIVE_SEND
                || d_kaType == KeepAliveMechanism.KEEPALIVE_SENDRECV)
            {
                lock (this)
                {
                    // The first send tick comes after about half the interval, e.g. 30 seconds
                    // gives (30 + 1) * 1000 / 2 = 15500 ms, and later ticks use the full interval.
                    d_kaSendTimer = new Timer(
                                    keepAliveSendClockCB,
                                    this,
                                    (d_kaSendInterval + 1) * 1000 / 2,
                                    Timeout.Infinite);
                }
            }

            if (d_kaType == KeepAliveMechanism.KEEPALIVE_RECV
                || d_kaType == KeepAliveMechanism.KEEPALIVE_SENDRECV)
            {
                lock (this)
                {
                    d_kaRecvTimer = new Timer(
                                    keepAliveRecvClockCB,
                                    this,
                                    d_kaRecvInterval * 1000,
                                    Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Receives every non-keep-alive message, and read failures, Closed for a bad size and
        /// DeadPeer from keep-alive, with null prolog and payload in those failure cases.
        /// </summary>
        protected internal abstract void messageCallback(ReadStatus readStatus,
                                                         MessageProlog prolog,
                                                         ByteBuffer payload);

        public virtual SessionInfo sessionInfo()
        {
            return d_sessionInfo;
        }
    }
}
