using System;
using System.IO;
using System.Text;
using System.Threading;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.msg.options;
using Talrotrolp.Bravelor.impl.infr.nio.intf;
using Talrotrolp.Bravelor.impl.infr.util;

using Talrotrolp.Bravelor.impl.intf;

namespace Talrotrolp.Bravelor.impl.infr.sm
{
    abstract class ApiSession : Session
    {
        private const int VERSION_N_LENGTH_NUM_BYTES = 8;
        private const int PROTOCOL_VERSION_1 = 1;
        private const int INT_SIZE = 4;
        private const int MSG_TYPE_ALIVE_V0_REQUEST = 1280;
        private const int MSG_TYPE_ALIVE_V0_RESPONSE = 1281;
        private const int OPTION_TYPE_TIMESTAMP = 22;
        private object d_lock = new object();
        private CbChannel d_channel;
        
        private volatile bool d_kaRecvActivity;
        private volatile bool d_kaSendActivity;
        private readonly KeepAliveMechanism d_kaType;
        private readonly int d_kaRecvInterval;
        private readonly int d_kaSendInterval;
        private Timer d_kaRecvTimer;
        private Timer d_kaSendTimer;

        private ITimerEventManager d_kaInactivityClockHandle;
        private ITimerEventManager d_kaResponseTimeoutClockHandle;

        private SessionInfo d_sessionInfo;
        private long d_keepaliveCount;
        private AliveCheckConfig d_aliveCheckConfig;
        private bool d_peerSupportsAliveRequest;
        
        private int d_kaInactivityRetries = 0;
        private ITimeSource d_timeSource;
        private ITimerEventManagerFactory d_timerEventManagerFactory;
        private DateTime d_lastTickTime;
        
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

        private class AnonymousClassReadCallback : CbChannel.ReadCallback
        {
            private ApiSession enclosingInstance;

            public AnonymousClassReadCallback(ApiSession enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public ApiSession Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public override void handleReadCb(CbChannel.ReadStatus readStatus,
                                              CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
                                              ByteBuffer data)
            {
                enclosingInstance.readCallback(readStatus, completionStatus, data);
            }
        }

        private static byte[] s_pad = new byte [VERSION_N_LENGTH_NUM_BYTES];

        private static Logger s_logger = Logger.getLogger("bravelor.infr.ApiSession");

        public ApiSession(CbChannel channel, SessionInfo sessionInfo)
        {
            d_channel = channel;
            d_kaType = KeepAliveMechanism.KEEPALIVE_NONE;
            d_kaRecvInterval = 0;
            d_kaSendInterval = 0;
            d_sessionInfo = sessionInfo;
            d_peerSupportsAliveRequest = false;
            d_timeSource = null;
            d_lastTickTime = System.DateTime.Now;
        }

        public ApiSession(CbChannel channel,
                          KeepAliveMechanism keepAliveMechanism,
                          int keepAliveSendIntervalSecs, 
                          int keepAliveRecvIntervalSecs,
                          SessionInfo sessionInfo) 
        {
            d_channel = channel;
            d_kaType = keepAliveMechanism;
            d_kaRecvInterval = keepAliveRecvIntervalSecs;
            d_kaSendInterval = keepAliveSendIntervalSecs;
            d_sessionInfo = sessionInfo;
            d_peerSupportsAliveRequest = false;
            d_timeSource = null;
            d_lastTickTime = System.DateTime.Now;
        }

        public ApiSession(CbChannel channel,
                          AliveCheckConfig aliveCheckConfig,
                          ITimeSource timeSource,
                          ITimerEventManagerFactory timerEventManagerFactory,
                          SessionInfo sessionInfo)
        {
            d_channel = channel;
            d_aliveCheckConfig = aliveCheckConfig;
            d_sessionInfo = sessionInfo;
            d_peerSupportsAliveRequest = true;
            d_timeSource = timeSource;
            d_timerEventManagerFactory = timerEventManagerFactory;
            d_lastTickTime = System.DateTime.Now;
        }

        public virtual CbChannel channel()
        {
            return d_channel;
        }

        public virtual int start()
        {
            startKeepAlive();
            CbChannel.ReadStatus status = d_channel.read(VERSION_N_LENGTH_NUM_BYTES,
                                                         new AnonymousClassReadCallback(this));
            if (status != CbChannel.ReadStatus.SUCCESS) 
            {
                return -1;
            }
            return 0;
        }
    
        public virtual int stop() 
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
            channel().close();
            return 0;
        }

        public virtual void sendMessage(MessageProlog prolog,
                                        ByteBuffer[] payload,
                                        int highWaterMark)
        {
            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose)) {
                logSend(prolog, payload);
            }

            ByteBuffer[] message = prepareOutput(prolog, payload);
            CbChannel.WriteStatus status = d_channel.write(message, 
                                                           null, 
                                                           highWaterMark);
            
            d_kaSendActivity = true;
            if (status != CbChannel.WriteStatus.SUCCESS) 
            {
                s_logger.log(System.Diagnostics.TraceLevel.Error, "Failed to send message");
                throw new IOException("Write failed, status = " + status);
            }
        }

        private ByteBuffer[] PrepareOutput(ByteBufferStreamable streamableObject)
        {
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            try 
            {
                streamableObject.streamOut(output);
            }
            catch (IOException e)
            {
                s_logger.log(System.Diagnostics.TraceLevel.Error, "IOException in streaming out object", e);
            }
            ByteBuffer[] buffers = output.reset();
            return buffers;
        }

        private ByteBuffer[] prepareOutput(MessageProlog prolog, 
                                           ByteBuffer[] payload)
        {
            ByteBufferOutputStream output = new ByteBufferOutputStream(128);
            try {
                prolog.streamOut(output);
            }
            catch (IOException e) {
                s_logger.log(System.Diagnostics.TraceLevel.Error, "IOException in streaming out prolog", e);
            }

            ByteBuffer[] prologBuffers = output.reset();
            int capacity = prologBuffers.Length +
                  (payload != null ? payload.Length : 0) + ((prolog.paddingNumBytes() == 0) ? 0 : 1);
            ByteBuffer[] buffers = new ByteBuffer[capacity];
            System.Array.Copy(prologBuffers, buffers, prologBuffers.Length);
            if (payload != null) {
                System.Array.Copy(payload, 0, buffers, prologBuffers.Length,
                        payload.Length);
            }
            if (prolog.paddingNumBytes() > 0) {
                buffers[capacity - 1] = ByteBuffer.wrap(s_pad, 0, 
                        prolog.paddingNumBytes());
            }
            return buffers;
        }

        private void readCallback(CbChannel.ReadStatus readStatus,
                                  CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
                                  ByteBuffer data) 
        {
            if (readStatus != CbChannel.ReadStatus.SUCCESS) 
            {
                messageCallback(readStatus, null, null);
                return;
            }
    
            d_kaRecvActivity = true;
            if (d_timeSource != null)
            {
                d_lastTickTime = d_timeSource.getDateTime();
            }
            
            completionStatus.d_numConsumed = 0;
            completionStatus.d_numNeeded = VERSION_N_LENGTH_NUM_BYTES;
            if (data.remaining() < VERSION_N_LENGTH_NUM_BYTES) 
            {
                return;
            }
            int startPos = data.Position;
            byte versionNum = data.get();
            // reserved byte
            data.get();
            // header size
            data.getShort();
            int totalSize = data.getInt();
            data.SetPosition(startPos);

            if (totalSize < VERSION_N_LENGTH_NUM_BYTES)
            {
                s_logger.log(System.Diagnostics.TraceLevel.Error,
                             "Invalid packet size " + totalSize + " from peer: "
                             + channel().remoteAddress());
                messageCallback(CbChannel.ReadStatus.CLOSED, null, null);
                return;
            }
    
            if (data.remaining() < totalSize) 
            {
                completionStatus.d_numNeeded = totalSize;
                return;
            }
            if (versionNum == PROTOCOL_VERSION_1) 
            {
                processV1Packet(readStatus, completionStatus, data);
            }
            else 
            {
                completionStatus.d_numConsumed = totalSize;
            }
        }

        private void processV1Packet(CbChannel.ReadStatus readStatus,
                                     CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
                                     ByteBuffer data)
        {
            ByteBufferInputStream input =  new ByteBufferInputStream(data);
            MessageProlog prolog = new MessageProlog();
            try 
            {
                prolog.streamIn(input);
            }
            catch (IOException e) 
            {
                s_logger.log(System.Diagnostics.TraceLevel.Error, "Failed to stream in prolog!", e);
            }

            if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose))
            { 
                logReceived(prolog, data);
            }
            switch (prolog.messageType())
            {
                case MSG_TYPE_ALIVE_V0_REQUEST:
                {
                    if (keepAliveHealthCheckCallback())
                    {
                        sendAliveResponse(prolog);
                    }
                } 
                break;

                case MSG_TYPE_ALIVE_V0_RESPONSE:
                {
                    handleKeepAliveResponse(prolog);
                }
                break;
                
                default:
                {
                    messageCallback(readStatus, prolog, data);
                }
                break;
            }
            completionStatus.d_numConsumed = (int)prolog.packetNumBytes();
            completionStatus.d_numNeeded = VERSION_N_LENGTH_NUM_BYTES;
        }
    
        public int keepAliveRecvInterval()
        {
            return d_kaRecvInterval;
        }

        public int keepAliveSendInterval()
        {
            return d_kaSendInterval;
        }

        public bool keepAliveHealthCheckCallback()
        {
            return true;
        }

        private void keepAliveFailureCallback()
        {
            s_logger.warning(" dead peer detected. closing connection from peer: " 
                             + channel().remoteAddress().ToString());
            messageCallback(CbChannel.ReadStatus.DEADPEER, null, null);
        }
        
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
                    d_kaRecvTimer.Change(d_kaRecvInterval * 1000, Timeout.Infinite);
                }   
            }
        }

        private void keepAliveSendClockCB(Object state)
        {
            if (!d_kaSendActivity) 
            {
                if (keepAliveHealthCheckCallback()) 
                {
                    AliveV0Message message = new AliveV0Message();
                    CbChannel.WriteStatus status = 
                                    d_channel.write(PrepareOutput(message), null);
                    if (Logger.isLoggable(System.Diagnostics.TraceLevel.Verbose))
                    {
                        s_logger.verbose("keep-alive write status: "+status);
                    }
                }
            }
            else {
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

        private void handleKeepAliveResponse(MessageProlog prolog)
        {
            s_logger.verbose("Received Alive response from " + d_channel.remoteAddress());
            RawOption option = prolog.findOption(OPTION_TYPE_TIMESTAMP);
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
                s_logger.info("Can not stream in KeepAlive Response option " + e + " .. Ignoring");
                timeStampOption = null;
            }

            if (timeStampOption != null)
            {
                DateTime now = System.DateTime.Now;
                TimeSpan rtt = new TimeSpan(now.Ticks - timeStampOption.timeStamp());
                s_logger.info("KeepAlive Request " + prolog.contextIdAsLong() + 
                               " RTT = " + rtt.TotalMilliseconds + "ms");
            }
                
            lock (d_lock)
            {
                if (prolog.contextIdAsLong() == d_keepaliveCount)
                {
                    if (d_kaResponseTimeoutClockHandle != null)
                    {
                        d_kaResponseTimeoutClockHandle.Dispose();
                        d_kaResponseTimeoutClockHandle = null;
                    }
                }
            }
        }

        private void sendAliveResponse(MessageProlog prolog)
        {
            prolog.setMessageType(MSG_TYPE_ALIVE_V0_RESPONSE);
            s_logger.verbose("Sending KeepAlive Response to " + d_channel.remoteAddress());
            CbChannel.WriteStatus status = 
                                d_channel.write(prepareOutput(prolog, null), null);
            s_logger.verbose("KeepAlive Response write status: "+status);
        }

        private void keepAliveAliveTimeoutCB(Object state)
        {
            lock (d_lock)
            {
                // do we have a receive activity?
                if (d_kaRecvActivity || null == d_kaResponseTimeoutClockHandle)
                {
                    s_logger.verbose("Receive activity from "
                                     + d_channel.remoteAddress()
                                     + ". Channel's alive.");
                    d_kaResponseTimeoutClockHandle = null;
                    return;
                }
                
                if (++d_kaInactivityRetries < d_aliveCheckConfig.d_inactivityRetries)
                {
                    s_logger.warning("Resending KeepAlive Request #" 
                                    + d_kaInactivityRetries + " to "
                                    + d_channel.remoteAddress());
                    sendKeepAliveRequest();
                    return;
                }
            }
            keepAliveFailureCallback();
        }

        private void sendKeepAliveRequest()
        {
            long count = ++d_keepaliveCount;
            DateTime now = System.DateTime.Now;
            MessageOption timeOption = new MessageOptionTimeStamp(now.Ticks);
            MessageProlog prolog = new MessageProlog();
            prolog.setContextId(count);
            prolog.setMessageType(MSG_TYPE_ALIVE_V0_REQUEST);
            prolog.appendOption(timeOption);
            CbChannel.WriteStatus status = 
                            d_channel.write(prepareOutput(prolog, null), null);
            s_logger.verbose("KeepAlive Request write status: " + status);
            
            long keepAliveTimeout = d_aliveCheckConfig.d_aliveResponseTimeout;
            d_kaResponseTimeoutClockHandle = d_timerEventManagerFactory.TimerEventManager(
                                               keepAliveAliveTimeoutCB, 
                                               this, 
                                               keepAliveTimeout, 
                                               Timeout.Infinite);

            s_logger.verbose("Waiting for KeepAlive Response from " 
                            + d_channel.remoteAddress() + " for " 
                            + keepAliveTimeout + "ms");
        }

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
                        s_logger.verbose("Recent Read Activity in the last interval. Cancel wait for KeepAlive Response.");
                    }
                    else
                    {
                        s_logger.verbose("Recent Read Activity in the last interval. No need to send KeepAlive Request.");
                    }
                    d_kaRecvActivity = false;
                }
                else if (null == d_kaResponseTimeoutClockHandle)
                {
                    d_kaInactivityRetries = 0;
                    s_logger.info("Sending KeepAlive Request to " 
                                   + d_channel.remoteAddress());
                    sendKeepAliveRequest();
                }
                else
                {
                    s_logger.verbose("Awaiting KeepAlive Response... Not sending another KeepAlive request");
                }
            }
            
            long nextInterval = d_aliveCheckConfig.d_inactivityTime 
                                - (long)(DateTime.Now - d_lastTickTime).TotalMilliseconds;
            if (nextInterval < 0)
            {
                nextInterval = d_aliveCheckConfig.d_inactivityTime;
            }
            
            s_logger.verbose("Rescheduling for "+ nextInterval + "ms");
            
            d_kaInactivityClockHandle = d_timerEventManagerFactory.TimerEventManager(
                                         keepAliveInactivityCheckCB,
                                         this,
                                         nextInterval,
                                         Timeout.Infinite);
        }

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
                s_logger.verbose("Scheduling inactivity clock every "+ d_aliveCheckConfig.d_inactivityTime + "ms");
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

        protected internal abstract void messageCallback(
                                                CbChannel.ReadStatus readStatus,
                                                MessageProlog prolog,
                                                ByteBuffer payload);


        private void logSend(MessageProlog prolog, ByteBuffer[] payload)
        {
            if (prolog != null) 
            {
                ByteBufferOutputStream os = new ByteBufferOutputStream();
                try 
                {
                    prolog.streamOut(os);
                }
                catch (IOException) 
                {
                    s_logger.warning( "Failure in streaming out prolog"
                                    + " for logging.");
                }
                StringBuilder sb;
                ByteBuffer[] buffers = os.reset();
                sb = new StringBuilder();
                for(int i = 0; i < buffers.Length; ++i) 
                {
                    sb.Append("\r\n");
                    PrintUtil.hexDump(sb, buffers[i].array(), 
                                      buffers[i].Position, 
                                      buffers[i].Limit);
                }
                s_logger.verbose("Sending message of "
                               + " MsgType:" + MessageTypes.toString(prolog.messageType())
                               + "(" + prolog.messageType() + ")"
                               + " SVC: " + prolog.serviceCode()
                               + " REQID: " + prolog.contextIdAsLong()
                               + " TO: " + d_channel.remoteAddress()
                               + " LEN: " + prolog.packetNumBytes()
                               + " PrologNumWords: " + prolog.prologNumWords()
                               + " PayloadNumBytes: " + prolog.payloadNumBytes()
                               + " HeaderNumWords: " + prolog.headerNumWords()
                               + " Prolog:" + sb.ToString());
            }
            if (payload != null)
            {
                StringBuilder sb = new StringBuilder();
                for(int i = 0; i < payload.Length; ++i) 
                {
                    sb.Append("\r\n");
                    PrintUtil.hexDump(sb, payload[i].array(), payload[i].Position, payload[i].Limit);
                }
                s_logger.verbose("Payload:" + sb.ToString());
            }
        }

        private void logReceived(MessageProlog prolog, ByteBuffer data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n");
            PrintUtil.hexDump(sb,
                              data.array(),
                              0,
                              prolog.prologNumWords() * INT_SIZE);

            s_logger.verbose("Received message of"
                           + " MsgType: " + MessageTypes.toString(prolog.messageType())
                           + "(" + prolog.messageType() + ")"
                           + " SVC: " + prolog.serviceCode()
                           + " REQID: " + prolog.contextIdAsLong()
                           + " FROM: " + d_channel.remoteAddress()
                           + " LEN: " + prolog.packetNumBytes()
                           + " PrologNumWords: " + prolog.prologNumWords()
                           + " PayloadNumBytes: " + prolog.payloadNumBytes()
                           + " HeaderNumWords: " + prolog.headerNumWords()
                           + " Prolog: " + sb.ToString());

            if (data != null)
            {
                StringBuilder payloadSb = new StringBuilder();
                payloadSb.Append("\r\n");
                PrintUtil.hexDump(payloadSb,
                                  data.array(),
                                  data.Position,
                                  data.Limit);
                s_logger.verbose("Payload:" + payloadSb.ToString());
            }
        }

        public virtual SessionInfo sessionInfo()
        {
            return d_sessionInfo;
        }
    }
}
