/*
 * Runs the client side of a session handshake over a CbChannel. start() moves to ALIVE_WAIT and
 * arms a timed read of one minimum v0 header. Each read completion reaches readCallback through
 * the NegotiatorReadCallback adapter, and the leading byte of the data picks v0 or v1 parsing. A
 * peer alive message is answered with a v0 or v1 connect-ask, chosen by the version that the peer
 * announces, and a connect-grant ends the exchange. Every handler reports back through
 * completionStatus the bytes it consumed and the bytes it still needs, and sets d_state to
 * COMPLETE before any result is passed with the shared SessionInfo to the NegotiationCallback.
 */
namespace Talrotrolp.Bravelor.impl.infr.sm
{
    using System;
    using System.Text;
    using Encoding = System.Text.Encoding;
    using System.Diagnostics;
    using Talrotrolp.Bravelor.impl.infr.util;
    using Talrotrolp.Bravelor.impl.infr.io;
    using Talrotrolp.Bravelor.impl.infr.nio.intf;
    using Talrotrolp.Bravelor.impl.infr.msg;
    using Talrotrolp.Bravelor.impl.infr.msg.options;

    internal class ApiClientSessionNegotiator
    {
   
        /// <summary>
        /// Size in bytes of the v0 long header: start() first reads this many bytes, and a v0
        /// packet whose size field is smaller is rejected.
        /// </summary>
        private const int BBCOMM_V0_MIN_HEADER_LENGTH = 24;
        /// <summary>
        /// When the v0 header's spare field equals this value in its upper 16 bits (under
        /// BB_SPARE_MAGIC_MASK), its two low bytes give the peer's major and minor protocol
        /// version; e.g. 0xbbcc0102 yields major 1, minor 2.
        /// </summary>
        private const long BB_SPARE_MAGIC  = 0xbbcc0000L;
        private const long BB_SPARE_MAGIC_MASK = 0xffff0000L;
        /// <summary>
        /// Signal value sent in both the v0 and the v1 connect-ask.
        /// </summary>
        private const int PeerSIGNAL = 1;
        /// <summary>
        /// Type codes used both as the v0 header packetType and as the v1 prolog messageType.
        /// </summary>
        private const int MSG_TYPE_CONNECT_ASK = 951;
        private const int MSG_TYPE_CONNECT_GRANT = 952;
        private const int MSG_TYPE_ALIVE = 984;
        /// <summary>
        /// Service code stamped on the v1 connect-ask prolog.
        /// </summary>
        private const long SERVICE_CODE_SM = 9L;
        /// <summary>
        /// Option type under which the padded version string is attached to the v1 connect-ask.
        /// </summary>
        private const int RAW_OPTION_TYPE_APPDATA = 3;
        
        /// <summary>
        /// Fixed set of outcome values compared by reference; the internal constructor limits new
        /// instances to this assembly, and ToString returns the name for logging.
        /// </summary>
        public class NegotiationResult
        {
            private string d_name;
            
            internal NegotiationResult(string name)
            {
                this.d_name = name;
            }
            
            public static readonly NegotiationResult SUCCESS =
                new NegotiationResult("SUCCESS");
            public static readonly NegotiationResult IO_ERROR =
                new NegotiationResult("IO_ERROR");
            public static readonly NegotiationResult CANCELED =
                new NegotiationResult("CANCELED");
            public static readonly NegotiationResult NEGOTIATION_ERROR =
                new NegotiationResult("NEGOTIATION_ERROR");
            public static readonly NegotiationResult INTERNAL_ERROR =
                new NegotiationResult("INTERNAL_ERROR");
            public static readonly NegotiationResult
            UNSUPPORTED_PEER_PROT_VERSION =
                new NegotiationResult("UNSUPPORTED_PEER_PROT_VERSION");
            
            public override string ToString()
            {
                return d_name;
            }
        }
        
        /// <summary>
        /// Handshake states: INITIAL after construction, ALIVE_WAIT after start(),
        /// CONNECTGRANT_WAIT only on the v0 path once a connect-ask is being sent, and COMPLETE
        /// once a result has been reported.
        /// </summary>
        public class NegotiatorState
        {
            private string d_name;
            
            internal NegotiatorState(string name)
            {
                this.d_name = name;
            }
            
            public static readonly NegotiatorState INITIAL =
                new NegotiatorState("INITIAL");
            public static readonly NegotiatorState ALIVE_WAIT =
                new NegotiatorState("ALIVE_WAIT");
            public static readonly NegotiatorState CONNECTGRANT_WAIT =
                new NegotiatorState("CONNECTGRANT_WAIT");
            public static readonly NegotiatorState COMPLETE =
                new NegotiatorState("COMPLETE");
           
            public override string ToString()
            {
                return d_name;
            }
        }
        /// <summary>
        /// Receives the outcome together with the negotiator itself, so the receiver can reach its
        /// channel, and the SessionInfo holding the negotiated version and features.
        /// </summary>
        public interface NegotiationCallback
        {
            void handleNegotiationResult(
                NegotiationResult result,
                ApiClientSessionNegotiator negotiator,
                SessionInfo sessionInfo);
        }

        /// <summary>
        /// Adapter subclassing CbChannel.ReadCallback that forwards each read completion to the
        /// enclosing negotiator's private readCallback.
        /// </summary>
        private class NegotiatorReadCallback : CbChannel.ReadCallback
        {
            private ApiClientSessionNegotiator enclosingInstance;

            public NegotiatorReadCallback(
                ApiClientSessionNegotiator enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public ApiClientSessionNegotiator Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public override void handleReadCb(
                CbChannel.ReadStatus readStatus,
                CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
                ByteBuffer data)
            {
                enclosingInstance.readCallback(readStatus,
                                               completionStatus,
                                               data);
            }
        }

        /// <summary>
        /// Only records state and fills SessionInfo with the channel addresses and product type; no
        /// I/O happens until start().
        /// </summary>
        public ApiClientSessionNegotiator(
            CbChannel channel,
            NegotiationCallback negotiationCb,
            VersionNumber appVersion,
            ProductType productType,
            string feature,
            long negotiationTimeout,
            string sessionId)
        {           

            d_sessionInfo = new SessionInfo();
            d_sessionInfo.setLocalAddress(channel.localAddress());
            d_sessionInfo.setPeerAddress(channel.remoteAddress());
            d_sessionInfo.setProductType(productType);
            
            d_localFeatures = feature;

            d_channel = channel;
            d_negotiationCb = negotiationCb;
            d_state = NegotiatorState.INITIAL;
            d_negotiationTimeout = negotiationTimeout;
            d_appVersion = appVersion;
            d_readCallback = new NegotiatorReadCallback(this);
            // Starts in v0 mode, so the first reply is parsed as a v0 header unless its leading
            // byte says otherwise.
            d_isV0 = true;
            // The logger name ends with sessionId, so log lines from this negotiator are kept per
            // session.
            d_logger = Logger.getLogger(
                "bravelor.Session.ApiClientSessionNegotiator." +
                sessionId);
        }
        
        public virtual void cancel()
        {
        }

        /// <summary>
        /// Arms a single timed read for the minimum v0 header and returns -1 if the channel refuses
        /// it, otherwise 0. On -1 no result goes to the callback, and the state stays ALIVE_WAIT.
        /// </summary>
        public virtual int start()
        {
            d_state = NegotiatorState.ALIVE_WAIT;
            
            if (d_channel.timedRead(BBCOMM_V0_MIN_HEADER_LENGTH,
                                    d_negotiationTimeout,
                                    d_readCallback) 
                != CbChannel.ReadStatus.SUCCESS)
            {
                return -1;
            }
            return 0;
        }

        public virtual CbChannel channel()
        {
            return d_channel;
        }
        
        /// <summary>
        /// Called for each read completion. A failed read reports IO_ERROR. Once v1 framing has
        /// been seen, every message goes to handleV1Message. Otherwise the first two bytes decide
        /// between v1 and v0 parsing.
        /// </summary>
        private void readCallback(
                   CbChannel.ReadStatus status,
                   CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
                   ByteBuffer data)
        {
            // Zeroed first, so any path that returns without setting them reports nothing consumed
            // and nothing more needed.
            completionStatus.d_numConsumed = 0;
            completionStatus.d_numNeeded = 0;

            if (status != CbChannel.ReadStatus.SUCCESS) {
                d_logger.verbose("Failed to read on channel status: "
                        + status);
                // Guard so that a failed read after negotiation has already finished does not
                // report a second result.
                if (d_state !=  NegotiatorState.COMPLETE) {
                    d_state = NegotiatorState.COMPLETE;
                    d_negotiationCb.handleNegotiationResult(
                            NegotiationResult.IO_ERROR,
                            this,
                            d_sessionInfo);
                }
                completionStatus.d_numConsumed = 0;
                completionStatus.d_numNeeded = 0;
                return;
            }
            
            // Once a v1 peer has been detected, every later read takes the v1 path.
            if (!d_isV0) {
                handleV1Message(completionStatus, data);
                return;
            }
            
            // The first two bytes are read as major and minor version, then rewound so the
            // handlers parse from the message start; with fewer than two bytes, both counters stay
            // zero.
            if (data.remaining() >= 2) {
                short majorVersion = data.get();
                short minorVersion = data.get();
                data.rewind();
            
                // A leading major version of 1 or more means v1 framing.
                if (majorVersion >= 1) {
                    // A v1 header arriving while still waiting for the alive message is reported
                    // as a negotiation error, and the message is not processed.
                    if (d_state == NegotiatorState.ALIVE_WAIT) {
                        d_state = NegotiatorState.COMPLETE;
                        d_negotiationCb.handleNegotiationResult(
                                NegotiationResult.NEGOTIATION_ERROR,
                                this,
                                d_sessionInfo);
                        return;
                    }
                    // From here on, all reads take the v1 path, and the peer version is stored in
                    // SessionInfo.
                    d_isV0 = false;
                
                    d_sessionInfo.setProtocolVersion(
                            new VersionNumber((int) majorVersion,
                                              (int) minorVersion,
                                              0,
                                              0));
                    handleV1Message(completionStatus, data);
                    return;
                }
                
                // Shorter v0 data is only traced, and the method returns with both counters still
                // zero.
                if (data.remaining() < BBCOMM_V0_MIN_HEADER_LENGTH) {
					System.Diagnostics.Trace.WriteLine("Bad message!");
					return;
				}

                // packetType is the header's first int; rewinding lets the chosen handler stream
                // in the whole header from the start.
                int packetType = data.getInt();
                data.rewind();

                switch (packetType) {
	                case MSG_TYPE_ALIVE:
						handleV0AliveMessage(completionStatus, data);
						return;
	                // A connect-ask from the peer is only traced; both counters stay zero.
	                case MSG_TYPE_CONNECT_ASK:
						System.Diagnostics.Trace.WriteLine("CONNECTASK");
						return;
					// A connect-grant counts only in CONNECTGRANT_WAIT; in any other state the
					// break leaves the switch, and the method returns with counters at zero.
					case MSG_TYPE_CONNECT_GRANT: {
						if (d_state != NegotiatorState.CONNECTGRANT_WAIT)
							break;
						ByteBufferInputStream inStream = 
							new ByteBufferInputStream(data);
                        ConnectAskV0Message connectGrant =
                            new ConnectAskV0Message();
                        // A stream-in failure is only traced, and the grant still completes the
                        // negotiation with SUCCESS.
                        try {
	                        connectGrant.streamIn(inStream);
	                    } catch (System.IO.IOException e) {
							System.Diagnostics.Trace.WriteLine(e.Message);
						}
						d_state = NegotiatorState.COMPLETE;
						d_negotiationCb.handleNegotiationResult(
							NegotiationResult.SUCCESS,
							this,
							d_sessionInfo);
						return;
					}
					// Any other packet type ends the negotiation with NEGOTIATION_ERROR.
					default:
						d_state = NegotiatorState.COMPLETE;
						d_negotiationCb.handleNegotiationResult(
							NegotiationResult.NEGOTIATION_ERROR,
							this,
							d_sessionInfo);
						return;
                }
            }
        }

    /// <summary>
    /// Parses a v0 alive packet and answers it. Returns 0 when it handled the packet or asked for
    /// more data. A negative code (-1 to -5) names the failing step: -1 to -3 report
    /// NEGOTIATION_ERROR here, and -4 and -5 follow a send failure that the send method has already
    /// reported.
    /// </summary>
    private int handleV0AliveMessage(
            CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
            ByteBuffer data)
    {
        if (data.remaining() >= BBCOMM_V0_MIN_HEADER_LENGTH) {
            // The type is read as unsigned, so values with the top bit set compare as large
            // positive numbers, not negative ones.
            long packetType =
                        (long) ((uint) data.getInt());
            if (packetType != MSG_TYPE_ALIVE) {
                d_logger.verbose("Received invalid packettype: " +
                        packetType);
                d_state = NegotiatorState.COMPLETE;
                d_negotiationCb.handleNegotiationResult(
                        NegotiationResult.NEGOTIATION_ERROR,
                        this,
                        d_sessionInfo);              
                return -1;
            }
            // The second int is the total v0 packet size; rewinding lets the full header be
            // streamed in from the start.
            int bbSize  = data.getInt();
            data.rewind();

            // A size below the header length cannot hold a header and is rejected.
            if (bbSize < BBCOMM_V0_MIN_HEADER_LENGTH) {
                d_logger.verbose("Received bad v0 packet: " + bbSize);
                d_state = NegotiatorState.COMPLETE;
                d_negotiationCb.handleNegotiationResult(
                        NegotiationResult.NEGOTIATION_ERROR,
                        this,
                        d_sessionInfo);              
                return -2;
            }
            
            // Parses only once the whole packet is present; otherwise numNeeded asks for bbSize
            // bytes and nothing is consumed.
            if (data.remaining() >= bbSize) {
                ByteBufferInputStream inStream =
                    new ByteBufferInputStream(data);
                BbcommV0MessageLongHeader msg =
                        new BbcommV0MessageLongHeader();
                try {
                    msg.streamIn(inStream);
                } catch (System.IO.IOException e) {
                    d_logger.log(TraceLevel.Verbose,
                                 "Failed to sream in header",
                                 e);
                    d_state = NegotiatorState.COMPLETE;
                    d_negotiationCb.handleNegotiationResult(
                            NegotiationResult.NEGOTIATION_ERROR,
                            this,
                            d_sessionInfo);              
                    return -3;
                }
                long spare = msg.spare;
                // A nonzero spare that carries the magic announces the peer version. Major 1 or
                // more switches to v1 and answers with a v1 connect-ask, and major 0 keeps v0; a
                // spare without the magic leaves d_isV0 unchanged.
                if (spare != 0 &&
                        (spare & BB_SPARE_MAGIC_MASK)  == BB_SPARE_MAGIC) {
                    short majorVersion = (short) ((spare >> 8) & 0xff);
                    short minorVersion = (short) (spare & 0xff);
                    if (majorVersion >= 1) {
                        d_isV0 = false;
                        
                        d_sessionInfo.setProtocolVersion(
                                new VersionNumber((int) majorVersion,
                                                  (int) minorVersion,
                                                  0,
                                                  0));
                        if (sendV1ConnectAsk() != 0) {
                            return -4;
                        }
                        // After the v1 ask, the alive packet is consumed and the next read waits
                        // for a v1 header.
                        completionStatus.d_numConsumed = bbSize;
                        completionStatus.d_numNeeded = 
                            MessageHeader.HEADER_LENGTH;
                    }
                    else {
                        d_isV0 = true;
                    }
                }
                // In v0 mode the alive packet is consumed, the next read waits for another v0
                // header, and a v0 connect-ask is sent.
                if (d_isV0) {
                    completionStatus.d_numConsumed = bbSize;
                    completionStatus.d_numNeeded = BBCOMM_V0_MIN_HEADER_LENGTH;
                    d_state = NegotiatorState.CONNECTGRANT_WAIT;
                    if (sendV0ConnectAsk() != 0) {
                        return -5;
                    }
                }
                else {
                    // In v1 mode the same buffer is then passed to handleV1Message.
                    handleV1Message(completionStatus, data);
                }
            }
            else {
                // Packet not yet complete: ask for its full size, e.g. 40 bytes when bbSize is 40.
                completionStatus.d_numNeeded = bbSize;
            }
        }
        else {
            // Fewer than 24 bytes are present: wait for a full v0 header.
            completionStatus.d_numNeeded = BBCOMM_V0_MIN_HEADER_LENGTH;
        }
        
        return 0;
    }
    
    /// <summary>
    /// Builds and writes a v0 connect-ask: a long header with the ask type, then product type, ASID
    /// serial number, padded version string, process id and signal. Each failure reports a result
    /// and returns -1 for encoding, -2 for serialization or -3 for the write; 0 means written.
    /// </summary>
    private int sendV0ConnectAsk() 
    {
        BbcommV0MessageLongHeader bbcommMsg =
                new BbcommV0MessageLongHeader();
        bbcommMsg.packetType = MSG_TYPE_CONNECT_ASK;
        // Extends the packet length by 28 bytes beyond the header's default value.
        bbcommMsg.packetLen += 16 + 12;
        
        ConnectAskV0Message connectAsk =
                new ConnectAskV0Message(bbcommMsg);
        connectAsk.setProductType(d_sessionInfo.productType());
        connectAsk.setASIDSerialNumber(d_sessionInfo.asidSn());
        byte[] versionString = null;
        try {
            // Any exception while formatting the version is reported as INTERNAL_ERROR.
            versionString = formatWordAlignedBbcommVersionString(d_appVersion);
        }
        catch (Exception e) {
            d_logger.log(TraceLevel.Info,
                         "Internal error encoding version",
                         e);
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                    NegotiationResult.INTERNAL_ERROR,
                    this,
                    d_sessionInfo);              
            return -1;
        }
        connectAsk.setVersionString(versionString);

        // Set before the write, so the grant check in readCallback accepts the reply.
        d_state = NegotiatorState.CONNECTGRANT_WAIT;
        try
        {
	        connectAsk.setPID(System.Diagnostics.Process.GetCurrentProcess().Id);
	    } catch (Exception) {
		    //PID, although important is no show stopper
	    }
        connectAsk.setSignal(PeerSIGNAL);
        
        ByteBufferOutputStream outStream = new ByteBufferOutputStream();
        try {
            connectAsk.streamOut(outStream);
        } catch (System.IO.IOException e) {
            d_logger.log(TraceLevel.Info,
                         "failed to streamout message",
                         e);
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                    NegotiationResult.INTERNAL_ERROR,
                    this,
                    d_sessionInfo);              
            return -2;
        }
        
        // reset() hands back the streamed bytes as the buffer array for the channel write.
        ByteBuffer[] writeBuffer = outStream.reset();

        // A write that does not return SUCCESS ends the negotiation with IO_ERROR.
        if (d_channel.write(writeBuffer, null) !=
                CbChannel.WriteStatus.SUCCESS)
        {
            d_logger.info("Failed to write on channel");
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                NegotiationResult.IO_ERROR,
                this,
                d_sessionInfo);
            return -3;
        }
        return 0;
    }
    
    /// <summary>
    /// Parses one v1 message. A null prolog means more bytes are needed or decoding failed, and in
    /// both cases parseProlog has already set the counters or reported. With the full payload
    /// present, a connect-grant ends with SUCCESS after reading the peer's features, an alive
    /// triggers a v1 connect-ask, and anything else is NEGOTIATION_ERROR.
    /// </summary>
    private void handleV1Message(
            CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
            ByteBuffer data)
    {
        MessageProlog msg = parseProlog(completionStatus, data);
        if (msg != null) {
            if (data.remaining() >= msg.payloadNumBytes()) {
                switch (msg.messageType()) {
                  case MSG_TYPE_CONNECT_GRANT: {
                    // Consumes packetNumBytes and asks for no further data, since the negotiation
                    // ends here.
                    completionStatus.d_numConsumed = (int) msg.packetNumBytes();
                    completionStatus.d_numNeeded = 0;
                    d_logger.info("session negotiation completed successfully");
                    d_state = NegotiatorState.COMPLETE;
                    
                    // Views only this message's payload: payloadNumBytes bytes over data's backing
                    // array, starting at the current position.
                    ByteBuffer feature = ByteBuffer.wrap(
                                                 data.array(),
                                                 data.Position,
                                                 (int) msg.payloadNumBytes());
                    ByteBufferInputStream inputStream =
                        new ByteBufferInputStream(feature);
                    ConnectMsg connectMsg = new ConnectMsg();
                    // A decode failure is only logged, and SUCCESS is still reported below.
                    try {
                        connectMsg.streamIn(inputStream);
                    }
                    catch (System.IO.IOException) {
                        d_logger.error("Failed to decode the CONNECT GRANT "
                                       + "DATA msg");
                    }

                    // "null" is only the logged text; features are decoded as ASCII and added to
                    // SessionInfo only when the peer sent some.
                    string featureStr = "null";
                    if (connectMsg.feature() != null) {
                        featureStr = Encoding.ASCII.GetString(
                                connectMsg.feature());
                        addFeatures(d_sessionInfo, featureStr);
                    }	
                    d_logger.info(
                            "Features returned from peer:\n" + featureStr);
	
                    d_negotiationCb.handleNegotiationResult(
                            NegotiationResult.SUCCESS,
                            this,
                            d_sessionInfo);
                    return;
                }
                // An alive in v1 mode is answered with a v1 connect-ask; if sending fails, the
                // result is already reported and the counters stay at zero.
                case MSG_TYPE_ALIVE: {
                    if (sendV1ConnectAsk() != 0) {
                        return;
                    }
                    // After sending, the alive is consumed and the next read waits for a v1
                    // header.
                    completionStatus.d_numConsumed = (int) msg.packetNumBytes();
                    completionStatus.d_numNeeded =
                                                MessageHeader.HEADER_LENGTH;
                    return;
                } 
                default: {
                    d_logger.verbose(
                            "Received Unsupported message: " +
                            msg.messageType());
                    d_state = NegotiatorState.COMPLETE;
                    d_negotiationCb.handleNegotiationResult(
                            NegotiationResult.NEGOTIATION_ERROR,
                            this,
                            d_sessionInfo);
                    return;
                }
                }
            }
            else {
                // Payload not all here: ask for the full packet size and consume nothing.
                completionStatus.d_numNeeded = (int) msg.packetNumBytes();
            }
        }
    }

    /// <summary>
    /// Adds CRLF-separated "key:value" lines to SessionInfo; e.g. "a: 1\r\nb:2" adds (a,1) and
    /// (b,2). Empty lines are dropped by the split. Lines without exactly one colon, such as "x" or
    /// "c:d:e", and lines with an empty key or value after trimming are logged as warnings and
    /// skipped.
    /// </summary>
    private void addFeatures(SessionInfo sessionInfo, string feature)
    {
        string[] features = feature.Split(
                new string [] {"\r\n"},
                StringSplitOptions.RemoveEmptyEntries);
        foreach (string line in features) {
            string [] kv = line.Split(new char [] {':'});

            if (kv.Length != 2) {
                d_logger.log(
                        TraceLevel.Warning,
                        String.Format(
                            "Illegal formatted feature. Couldn't parse " +
                            "{0} in\n {1}",
                            line,
                            feature));
                continue;
            }
            string key = kv[0].Trim();
            string value = kv[1].Trim();
            if (key.Length == 0 || value.Length == 0) {
                d_logger.log(
                        TraceLevel.Warning,
                        String.Format(
                            "Illegal formatted feature. Couldn't parse " +
                            "key/value from {0} in\n{1}",
                            line,
                            feature));
                continue;
            }
            sessionInfo.addFeature(key, value);
        }
    }

    /// <summary>
    /// Reads the fixed v1 header to learn the prolog length in 4-byte words, then reads the full
    /// prolog. Returns null when more data is needed, with numNeeded set to the header length or
    /// the prolog size, or on a decode error that has already been reported; e.g. prologNumWords 5
    /// needs 20 bytes before the prolog is parsed.
    /// </summary>
    private MessageProlog parseProlog(
            CbChannel.ReadCallback.ReadCompletionStatus completionStatus,
            ByteBuffer data)
    {
        MessageProlog msg = null;
        if (data.remaining() >= MessageHeader.HEADER_LENGTH) {
            ByteBufferInputStream inStream =
                new ByteBufferInputStream(data);
            MessageHeader bbMsg = new MessageHeader();
            try {
                bbMsg.streamIn(inStream);
            } catch (System.IO.IOException e) {
                d_logger.log(TraceLevel.Verbose,
                             "could not stream in v1 header: ",
                             e);
                d_state = NegotiatorState.COMPLETE;
                d_negotiationCb.handleNegotiationResult(
                        NegotiationResult.NEGOTIATION_ERROR,
                        this,
                        d_sessionInfo);
                return null;
            }
            // Rewinds so the prolog is read from the message start, header included.
            data.rewind();
            if (data.remaining() >= bbMsg.prologNumWords() * 4) {
                msg = new MessageProlog();

                try {
                    msg.streamIn(inStream);
                } catch (System.IO.IOException e) {
                    d_logger.log(TraceLevel.Verbose,
                                 "could not stream in prolog",
                                 e);
                    d_state = NegotiatorState.COMPLETE;
                    d_negotiationCb.handleNegotiationResult(
                            NegotiationResult.NEGOTIATION_ERROR,
                            this,
                            d_sessionInfo);
                    return null;
                }
            }
            else {
                completionStatus.d_numNeeded = bbMsg.prologNumWords() * 4;
            }
        }
        else {
            completionStatus.d_numNeeded = MessageHeader.HEADER_LENGTH;
        }
        
        return msg;
    }
    
    /// <summary>
    /// Builds a v1 connect-ask: a prolog with ask type, service code and the app version as a raw
    /// option, followed by a ConnectMsg payload with pid, signal, product type and local features.
    /// The payload length is set on the prolog before streaming, because the prolog is written
    /// first. Failures report INTERNAL_ERROR or IO_ERROR and return -1, -2 or -3.
    /// </summary>
    private int sendV1ConnectAsk()
    {
        MessageProlog connectAsk = new MessageProlog();
        connectAsk.setMessageType(MSG_TYPE_CONNECT_ASK);
        connectAsk.setServiceCode(SERVICE_CODE_SM);
        
        byte[] appVersion = null;
        try {
            appVersion = formatWordAlignedBbcommVersionString(d_appVersion);
        }
        catch (System.IO.IOException e) {
            d_logger.log(TraceLevel.Verbose,
                         "Internal error encoding version",
                         e);
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                    NegotiationResult.INTERNAL_ERROR,
                    this,
                    d_sessionInfo);
            return -1;
        }

        // The option length is given in 4-byte words; the version string is padded to a multiple
        // of 4, so the division is exact, e.g. 20 bytes give 5 words.
        RawOption option = new RawOption(RAW_OPTION_TYPE_APPDATA,
                                         appVersion,
                                         appVersion.Length / 4);
        
        connectAsk.appendOption(option);
        
        ConnectMsg connectMsg = new ConnectMsg();
        try {
            connectMsg.Pid = System.Diagnostics.Process.GetCurrentProcess().Id;
        }
        catch (Exception) {
            //PID, although important is no show stopper
        }
        connectMsg.Signal = PeerSIGNAL;
        connectMsg.setProductType(d_sessionInfo.productType());
        
        try {
            connectMsg.setFeature(d_localFeatures);
        } catch (Exception e) {
            d_logger.log(TraceLevel.Verbose,
                         "Internal error encoding feature string",
                         e);
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                    NegotiationResult.INTERNAL_ERROR,
                    this,
                    d_sessionInfo);
            return -1;
        }
        // Payload size taken from the ConnectMsg after its feature string is set, so it matches
        // the bytes streamed after the prolog.
        connectAsk.setPayloadNumBytes(connectMsg.dataLength());
        
        ByteBufferOutputStream outStream = new ByteBufferOutputStream();
        
        try {
            connectAsk.streamOut(outStream);
            connectMsg.streamOut(outStream);
        } catch (System.IO.IOException e) {
            d_logger.log(TraceLevel.Verbose,
                         "failed to streamout message",
                         e);
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                    NegotiationResult.INTERNAL_ERROR,
                    this,
                    d_sessionInfo);              
            return -2;
        }
        
        ByteBuffer[] writeBuffer = outStream.reset();

        if (d_channel.write(writeBuffer, null) !=
                CbChannel.WriteStatus.SUCCESS)
        {
            d_logger.verbose("Failed to write on channel");
            d_state = NegotiatorState.COMPLETE;
            d_negotiationCb.handleNegotiationResult(
                NegotiationResult.IO_ERROR,
                this,
                d_sessionInfo);              
            return -3;
        }
        return 0;
    }

    private byte[] formatWordAlignedBbcommVersionString(VersionNumber version)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("Version {0}.{1}.{2}.{3}",
                        version.major(),
                        version.minor(),
                        version.patch(),
                        version.build());
        sb.Append('\0'); // Add the null terminator
        
        int strLen = sb.Length;
        // strLen & 3 is the remainder mod 4, and the padding fills up to the next multiple of 4.
        int padding = (strLen & 3) != 0 ? 4 - (strLen & 3) : 0;
        for (int idx = 0; idx < padding; ++idx) {
            sb.Append('\0');
        }
        return Encoding.ASCII.GetBytes(sb.ToString());
    }
  
    private CbChannel d_channel;
    private NegotiationCallback d_negotiationCb;
    /// <summary>
    /// Set to COMPLETE before every result callback; the read-failure path checks it so that no
    /// second result is reported.
    /// </summary>
    private NegotiatorState d_state;
    /// <summary>
    /// Passed unchanged to the channel's timed read in start().
    /// </summary>
    private long d_negotiationTimeout;
    private VersionNumber d_appVersion;
    /// <summary>
    /// Created once in the constructor and handed to the channel by start().
    /// </summary>
    private CbChannel.ReadCallback d_readCallback;
    private SessionInfo d_sessionInfo;
    /// <summary>
    /// True until the peer shows v1 through its leading version byte or the spare magic; once
    /// false, readCallback sends every message to handleV1Message.
    /// </summary>
    private bool d_isV0;
    private Logger d_logger;
    /// <summary>
    /// Feature string sent in the v1 connect-ask; features returned by the peer go into SessionInfo
    /// instead.
    /// </summary>
    private string d_localFeatures;
  }  
}
