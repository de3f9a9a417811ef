/*
 * Runs the client side of a session handshake over a stream channel, with every timed read
 * completing in ReadCallback, which dispatches on the current NegotiatorState and the message
 * type. Start waits for a v0 ALIVE from the peer. The spare field of that ALIVE decides whether
 * the client replies with a v0 or a v1 CONNECTASK. A v0 CONNECTGRANT finishes at once. A v1 grant
 * is followed by an ALIVE, or by a START_TLS, SSL_AUTH_RESPONSE, STOP_TLS exchange and a final
 * ALIVE. Handlers report consumed and needed byte counts through ReadCompletionStatus, and may
 * replace channel.Stream with a TLS, raw or zlib stream. Results reach the caller through
 * EndNegotiation.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Text;
using Encoding = System.Text.Encoding;
using Talrotrolp.Bravelor.Internal.Infrastructure.Exceptions;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Api;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Requests;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using JetBrains.Annotations;
using Status = Talrotrolp.Bravelor.Internal.Interfaces.Status;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions.Negotiation {
    using Compression = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Compression;

    internal class ApiClientSessionNegotiator : IApiSessionNegotiator {
        /// <summary>
        /// Compressions this client offers in its v1 CONNECTASK and accepts in a grant;
        /// Compression.None is accepted as well through IsSupportedCompression.
        /// </summary>
        private static readonly Compression[] SupportedCompressions = { Compression.Zlib };

        /// <summary>
        /// Smallest legal v0 packet, used both as the first read size and as the lower bound
        /// checked against every v0 packet length field.
        /// </summary>
        private const int BbcommV0MinHeaderLength = 24;
        // BB spare field magic BB BB [NULL][NULL]
        private const long BbSpareMagic = 0xBBBB0000;
        /// <summary>
        /// Keeps bits 16 to 31 of the spare field, so only the two magic bytes are compared and the
        /// low two bytes stay free to carry a v1 version.
        /// </summary>
        private const long BbSpareMagicMask = 0xFFFF0000;
        /// <summary>
        /// Written as the signal value into both the v0 and the v1 CONNECTASK.
        /// </summary>
        private const int PeerSignal = 1;

        /// <summary>
        /// The channel's stream as it was at construction; STOP_TLS restores it and compares
        /// against it to tell whether a TLS stream is currently installed.
        /// </summary>
        private readonly Stream transportStream;
        private readonly ITlsInitialHandshaker tlsHandshaker;
        private readonly Logger logger;
        private readonly SessionInfo sessionInfo;
        private readonly NegotiationCallback negotiationCb;
        /// <summary>
        /// Overall budget in milliseconds, measured from startTime; later reads get only what is
        /// left of it.
        /// </summary>
        private readonly long negotiationTimeout;
        private readonly VersionNumber appVersion;
        private readonly string localFeatures;
        private readonly IEncodableCodec codec;
        /// <summary>
        /// The stream inside this channel is replaced during negotiation, and the same channel
        /// object is handed to the callback at the end.
        /// </summary>
        private ICbStreamChannel channel;
        private NegotiatorState state;
        /// <summary>
        /// Set by Start and used to work out the remaining time for reads issued after the TLS
        /// handshake and after STOP_TLS.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Starts true and is cleared when a v1 header or a v1 version in the ALIVE spare field is
        /// seen; once false, reads in ConnectgrantWait go straight to the v1 parser.
        /// </summary>
        private bool isV0;

        /// <summary>
        /// Captures local and peer addresses and the product type into a fresh SessionInfo before
        /// any I/O, so the callback always receives them even if negotiation fails at once.
        /// </summary>
        public ApiClientSessionNegotiator(ICbStreamChannel channel, ITlsInitialHandshaker tlsInitialHandshaker,
            NegotiationCallback negotiationCb, VersionNumber appVersion, ProductType productType, string feature,
            long negotiationTimeout, LoggerCreator loggerCreator, IEncodableCodec codec = null) {
            sessionInfo = new SessionInfo();
            sessionInfo.setLocalAddress(channel.LocalAddress());
            sessionInfo.setPeerAddress(channel.RemoteAddress());
            sessionInfo.setProductType(productType);
            localFeatures = feature;

            this.channel = channel;
            transportStream = channel.Stream;
            this.tlsHandshaker = tlsInitialHandshaker;
            this.negotiationCb = negotiationCb;
            state = NegotiatorState.Initial;
            this.negotiationTimeout = negotiationTimeout;

            this.appVersion = appVersion;
            isV0 = true;
            // Without a codec argument, v1 SSL_AUTH_RESPONSE payloads are decoded by a new
            // EncodableCodec.
            this.codec = codec ?? new EncodableCodec();

            logger = loggerCreator.Create(nameof(ApiClientSessionNegotiator));
        }

        /// <summary>
        /// Read-only view of the state machine; it becomes Complete once EndNegotiation has run.
        /// </summary>
        public NegotiatorState State => state;

        /// <summary>
        /// None is always accepted even though it is not in SupportedCompressions; any other value
        /// must appear in that array.
        /// </summary>
        public static bool IsSupportedCompression(Compression compression) {
            return compression == Compression.None || Array.Exists(SupportedCompressions, x => x == compression);
        }

        /// <summary>
        /// Returns the static array itself rather than a copy.
        /// </summary>
        public static Compression[] GetSupportedCompressions() {
            return SupportedCompressions;
        }

        public SessionInfo GetSessionInfo() {
            return sessionInfo;
        }

        /// <summary>
        /// No-op here: nothing is stopped by this class, so a running negotiation continues to
        /// completion or timeout.
        /// </summary>
        public virtual void Cancel() { }

        /// <summary>
        /// Must be called once to begin; it records the start time and moves to AliveWait before
        /// arming the read, so the first callback sees the correct state.
        /// </summary>
        public virtual int Start() {
            startTime = DateTime.Now;
            state = NegotiatorState.AliveWait;
            // Asks for at least one full v0 header; completions arrive in ReadCallback.
            ReadStatus readStatus = channel.TimedRead(BbcommV0MinHeaderLength, negotiationTimeout,
                ReadCallback);
            // Only the result of arming the read is reported here; read failures and protocol
            // errors later arrive through the negotiation callback.
            if (readStatus != ReadStatus.Success) {
                return -1;
            }
            return 0;
        }

        public ICbStreamChannel GetChannel() {
            return channel;
        }

        /// <summary>
        /// Peeks the length word at byte offset 4 without moving the buffer; needs at least 8 bytes
        /// remaining, which callers guarantee by first checking for a 24-byte header.
        /// </summary>
        private static bool HasFullMessage(ByteBuffer data, ReadCompletionStatus completionStatus) {
            // Position is saved and restored so the handler that calls this can still parse the
            // message from its start.
            int pos = data.Position;
            data.GetInt();
            int msgLen = data.GetInt();
            data.SetPosition(pos);
            // Example: length field 32 with 24 bytes buffered sets NumNeeded to 32 and consumes
            // nothing, so the read layer calls back once 32 bytes are there.
            if (data.Remaining() < msgLen) {
                completionStatus.NumConsumed = 0;
                completionStatus.NumNeeded = msgLen;
                return false;
            }

            // On success the whole message, and nothing after it, is marked consumed.
            completionStatus.NumConsumed = msgLen;
            return true;
        }

        private static byte[] FormatWordAlignedBbcommVersionString(VersionNumber version) {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "Version {0}.{1}.{2}.{3}",
                version.major(), version.minor(), version.patch(), version.build());
            // The terminating NUL is counted before padding is computed, so padding covers the
            // terminator too.
            stringBuilder.Append('\0');
            // Padding is computed on the character count; this equals the UTF-8 byte count because
            // every character here is ASCII.
            int padding = SystemUtilities.ComputeWordAlignedPaddingLength(stringBuilder.Length);
            stringBuilder.Append('\0', padding);
            // SendV1ConnectAsk divides this byte length by 4 to get the option's word count.
            return System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString());
        }

        /// <summary>
        /// Callback from the TLS handshaker; on success the SslStream becomes the channel's stream
        /// and the next read waits for SSL_AUTH_RESPONSE.
        /// </summary>
        private void HandleHandshakeStatus(Status status, SslStream stream) {
            if (status == Status.SUCCESS) {
                // Remaining budget, not elapsed time: with a 30000 ms timeout and 12000 ms gone,
                // this comes to 18000 ms.
                TimeSpan elapsed = startTime.AddMilliseconds(negotiationTimeout).Subtract(DateTime.Now);

                state = NegotiatorState.SslAuthResponseWait;
                // Later reads and writes go through TLS; transportStream still holds the raw
                // stream for STOP_TLS.
                channel.Stream = stream;
                // A handshake that finishes without encryption is recorded as Verified with an
                // empty cipher description.
                if (stream.IsEncrypted) {
                    sessionInfo.EncryptionStatus = EncryptionStatus.Encrypted;
                    sessionInfo.CipherDescription = stream.CipherAlgorithm.ToString();
                }
                else {
                    sessionInfo.EncryptionStatus = EncryptionStatus.Verified;
                    sessionInfo.CipherDescription = string.Empty; // No cipher suite negotiated
                }

                // Waits for at least 44 bytes, using only the part of the original timeout that is
                // left.
                ReadStatus readStatus = channel.TimedRead(44,
                    (long) elapsed.TotalMilliseconds, ReadCallback);
                if (readStatus != ReadStatus.Success) {
                    EndNegotiation(NegotiationResult.IoError);
                }
            }
            else {
                // A handshake failure ends the negotiation without reading further.
                EndNegotiation(NegotiationResult.TlsNegotiationError);
            }
        }

        /// <summary>
        /// Accepted only after a CONNECTGRANT, that is in AliveOrStartTlsWait; starting TLS needs a
        /// handshaker supplied at construction.
        /// </summary>
        private void HandleStartTlsMessage(ByteBuffer data, ReadCompletionStatus completionStatus) {
            bool resetState = false;

            // The finally block ends the negotiation for the two rejected cases; an incomplete
            // message returns without ending it and waits for more bytes.
            try {
                if (state != NegotiatorState.AliveOrStartTlsWait) {
                    logger.Error("Received unexpected START_TLS message", null);
                    resetState = true;
                    return;
                }

                // Only the framing is checked; the START_TLS body itself is not decoded.
                if (!HasFullMessage(data, completionStatus)) {
                    return;
                }

                if (tlsHandshaker == null) {
                    logger.Error("Client didn't provide credentials", null);
                    resetState = true;
                    return;
                }

                // The handshake runs over the current channel stream; its result arrives in
                // HandleHandshakeStatus.
                tlsHandshaker.DoHandshake(HandleHandshakeStatus, channel.Stream);
            }
            finally {
                // Keeps the EndNegotiation call in one place for the early returns above.
                if (resetState) {
                    EndNegotiation(NegotiationResult.NegotiationError);
                }
            }
        }

        /// <summary>
        /// v0 handler for the authorization reply that follows the TLS handshake.
        /// </summary>
        private void HandleSslAuthResponseMessage(ByteBuffer data,
            [NotNull] ReadCompletionStatus completionStatus) {
            Precondition.ParameterNotNull(completionStatus, nameof(completionStatus));

            // Any state other than SslAuthResponseWait ends the negotiation with NegotiationError.
            if (state != NegotiatorState.SslAuthResponseWait) {
                logger.Warning("Illegal state: {0}, expecting {1}", state,
                    NegotiatorState.SslAuthResponseWait, null);
                EndNegotiation(NegotiationResult.NegotiationError);
                return;
            }

            // NumConsumed is set here to the message length, which stays in effect on the success
            // path below.
            if (!HasFullMessage(data, completionStatus)) {
                return;
            }

            SslAuthResponseMessage response;
            try {
                // Decodes from the buffer's current position; an IOException ends the negotiation.
                response = new SslAuthResponseMessage(new ByteBufferInputStream(data));
            }
            catch (IOException e) {
                logger.Warning("Failed to decode SSL_AUTH_RESPONSE event", e);
                EndNegotiation(NegotiationResult.NegotiationError);
                return;
            }

            // A non-success code goes through the shared failure path with no ErrorInfo.
            if (response.AuthorizationReturnCode != AuthorizationReturnCode.SUCCESS) {
                logger.Warning("TLS handshake failed: {0}", response.AuthorizationReturnCode);
                ProcessSslAuthFailureResponse(response.AuthorizationReturnCode, null);
                return;
            }

            // After success the next message expected is a v0-sized STOP_TLS or ALIVE.
            completionStatus.NumNeeded = BbcommV0MinHeaderLength;
            sessionInfo.d_asid = response.ClientId;
            sessionInfo.d_asidSn = response.ClientSn;
            logger.Info(
                "Passed Authorization Serial Number: {0}, ClientId: {1} for {2}",
                sessionInfo.d_asid,
                sessionInfo.d_asidSn,
                sessionInfo.d_peerAddress);
            // From here either STOP_TLS or a final ALIVE is accepted.
            state = NegotiatorState.AliveOrStopTlsWait;
        }

        /// <summary>
        /// Tears down TLS on request, starts compression if granted, sends a v0 ALIVE and waits for
        /// the peer's ALIVE to finish.
        /// </summary>
        private void HandleStopTlsMessage(ByteBuffer data, ReadCompletionStatus completionStatus) {
            if (state != NegotiatorState.AliveOrStopTlsWait) {
                logger.Warning("Received unexpected STOP_TLS message", null);
                return;
            }

            // Reference comparison: the stream is still the original one when no TLS stream was
            // installed.
            if (channel.Stream == transportStream) {
                logger.Warning("Received STOP_TLS event while there's no TLS session", null);
                return;
            }

            // Length is peeked here so that, after the full-message check, the buffer can be moved
            // past this packet.
            int pos = data.Position;
            data.GetInt();
            int msgLen = data.GetInt();
            data.SetPosition(pos);

            // An unexpected state, a missing TLS session or an incomplete message all return
            // without ending the negotiation.
            if (!HasFullMessage(data, completionStatus)) {
                return;
            }

            sessionInfo.EncryptionStatus = EncryptionStatus.Verified;
            sessionInfo.CipherDescription = string.Empty; // No cipher suite negotiated
            // Returns to the raw transport; the TLS stream object is dropped without being closed
            // here.
            channel.Stream = transportStream;
            // Moves past STOP_TLS so that any bytes after it become the starting input of the zlib
            // stream.
            data.SetPosition(pos + msgLen);
            // Compression is started here, before the ALIVE exchange, which is why
            // HandleV0AliveMessage skips it in AliveAfterStopTlsWait.
            NegotiationResult result = StartChannelCompressionIfNecessary(data);
            // Everything up to the buffer limit is consumed because any trailing bytes now belong
            // to the compressed stream.
            completionStatus.NumConsumed = data.Limit - pos;
            if (result != NegotiationResult.Success) {
                EndNegotiation(result);
                return;
            }

            // Sends a bare v0 ALIVE through the new stream, whether compressed or raw, as the
            // client's side of the final exchange.
            ByteBufferOutputStream optionsStream = new ByteBufferOutputStream(BbcommV0MinHeaderLength);
            AliveV0Message aliveMessage = new AliveV0Message();
            aliveMessage.streamOut(optionsStream);
            ByteBuffer[] buffers = optionsStream.Reset();
            if (channel.Write(buffers) != WriteStatus.Success) {
                EndNegotiation(NegotiationResult.IoError);
                return;
            }

            // Remaining budget, computed as in HandleHandshakeStatus.
            TimeSpan elapsed = startTime.AddMilliseconds(negotiationTimeout).Subtract(DateTime.Now);
            ReadStatus readStatus = channel.TimedRead(BbcommV0MinHeaderLength,
                (long) elapsed.TotalMilliseconds, ReadCallback);
            if (readStatus != ReadStatus.Success) {
                EndNegotiation(NegotiationResult.IoError);
                return;
            }

            // Set after the read is armed; the next ALIVE ends negotiation without starting
            // compression again.
            state = NegotiatorState.AliveAfterStopTlsWait;
        }

        /// <summary>
        /// Single entry point for every read completion; decides between v0 and v1 framing and
        /// routes to a handler.
        /// </summary>
        private void ReadCallback(ReadStatus status, ReadCompletionStatus completionStatus, ByteBuffer data) {
            // Both counters are reset so that a handler that returns without setting them reports
            // nothing consumed and nothing needed.
            completionStatus.NumConsumed = 0;
            completionStatus.NumNeeded = 0;
            // A failed read after completion is only logged; before completion it ends the
            // negotiation with IoError.
            if (status != ReadStatus.Success) {
                logger.Verbose("Failed to read on channel status: {0}", status, null);
                if (state != NegotiatorState.Complete) {
                    EndNegotiation(NegotiationResult.IoError);
                }

                return;
            }

            // Once v1 is chosen and a grant is pending, bytes go straight to the v1 parser without
            // the byte peek below.
            if (!isV0 && state == NegotiatorState.ConnectgrantWait) {
                HandleV1Message(completionStatus, data);
                return;
            }

            // With fewer than 2 bytes nothing is done and both counters stay 0.
            if (data.Remaining() >= 2) {
                int pos = data.Position;
                short byte0 = data.Get();
                short byte1 = data.Get();
                data.SetPosition(pos);

                // A first byte of 1 or more is taken as a v1 header whose first two bytes are the
                // major and minor protocol version; for example 01 02 gives version 1.2.0.0. A
                // zero first byte means v0 framing.
                if (byte0 >= 1) {
                    // The peer's first message must be a v0 ALIVE, so a v1 header while still in
                    // AliveWait ends with IoError.
                    if (state == NegotiatorState.AliveWait) {
                        EndNegotiation(NegotiationResult.IoError);
                        return;
                    }

                    // A v1 header later in the exchange switches the session to v1 and records the
                    // version it carries.
                    isV0 = false;
                    sessionInfo.setProtocolVersion(new VersionNumber((int) byte0, (int) byte1, 0, 0));
                    HandleV1Message(completionStatus, data);
                    return;
                }

                // A partial v0 header is only traced; both counters stay 0.
                if (data.Remaining() < BbcommV0MinHeaderLength) {
                    Trace.WriteLine("Bad message!");
                    return;
                }

                pos = data.Position;
                // The first word is the packet type, the second the packet length; position is
                // restored so handlers parse from the start.
                MessageType messageType = (MessageType) (uint) data.GetInt();
                int packetLen = data.GetInt();
                data.SetPosition(pos);
                // A length below the header size cannot frame a packet and ends the negotiation.
                if (packetLen < BbcommV0MinHeaderLength) {
                    logger.Verbose("Received bad v0 packet: {0}", packetLen, null);
                    EndNegotiation(NegotiationResult.NegotiationError);
                    return;
                }

                // Dispatch on the v0 packet type; each handler checks the state itself, except
                // CONNECTASK, which is only traced.
                switch (messageType) {
                    case MessageType.ALIVE:
                        HandleV0AliveMessage(completionStatus, data);
                        break;
                    case MessageType.CONNECTASK: {
                        Trace.WriteLine("CONNECTASK");
                        break;
                    }
                    // A CONNECTGRANT outside ConnectgrantWait is ignored.
                    case MessageType.CONNECTGRANT:
                        if (state == NegotiatorState.ConnectgrantWait) {
                            ByteBufferInputStream input = new ByteBufferInputStream(data);
                            ConnectAskV0Message connectAskMessage = new ConnectAskV0Message();
                            try {
                                connectAskMessage.streamIn(input);
                            }
                            catch (IOException e) {
                                Trace.WriteLine(e.Message);
                            }

                            // On the v0 path the grant finishes the negotiation directly; an
                            // IOException while reading it is only traced and the result is still
                            // Success.
                            EndNegotiation(NegotiationResult.Success);
                            break;
                        }

                        break;
                    case MessageType.START_TLS:
                        HandleStartTlsMessage(data, completionStatus);
                        break;
                    case MessageType.SSL_AUTH_RESPONSE:
                        HandleSslAuthResponseMessage(data, completionStatus);
                        break;
                    case MessageType.STOP_TLS:
                        HandleStopTlsMessage(data, completionStatus);
                        break;
                    // Any other v0 packet type ends the negotiation with NegotiationError.
                    default:
                        EndNegotiation(NegotiationResult.NegotiationError);
                        break;
                }
            }
        }

        /// <summary>
        /// Handles both the peer's first ALIVE, which selects the protocol version, and the final
        /// ALIVE that completes negotiation.
        /// </summary>
        private void HandleV0AliveMessage(ReadCompletionStatus completionStatus, ByteBuffer data) {
            // These three states mean the handshake is done and this ALIVE finishes it.
            if (state == NegotiatorState.AliveOrStartTlsWait || state == NegotiatorState.AliveOrStopTlsWait ||
                state == NegotiatorState.AliveAfterStopTlsWait) {
                int pos = data.Position;
                data.GetInt();
                int packetLength = data.GetInt();
                data.SetPosition(pos);

                // An incomplete packet requests its full length and consumes nothing.
                if (data.Remaining() < packetLength) {
                    completionStatus.NumConsumed = 0;
                    completionStatus.NumNeeded = packetLength;
                    return;
                }

                completionStatus.NumConsumed = packetLength;
                completionStatus.NumNeeded = 0;

                // Moves past the ALIVE so that any trailing bytes can seed the compressed stream.
                data.SetPosition(pos + packetLength);

                NegotiationResult result = NegotiationResult.Success;
                // After STOP_TLS, compression was already started, so it is not started twice.
                if (state != NegotiatorState.AliveAfterStopTlsWait) {
                    result = StartChannelCompressionIfNecessary(data);
                }

                // Consumes to the buffer limit, since leftover bytes were either handed to the
                // zlib stream or are not read further.
                completionStatus.NumConsumed = data.Limit - pos;
                EndNegotiation(result);
                return;
            }

            // First-ALIVE path, normally reached in AliveWait; with fewer than 24 bytes it asks
            // for a full header.
            if (data.Remaining() >= BbcommV0MinHeaderLength) {
                int pos = data.Position;
                MessageType messageType =
                    (MessageType) (uint) data.GetInt();
                if (messageType != MessageType.ALIVE) {
                    logger.Verbose("Received invalid packet type: {0}", messageType, null);
                    EndNegotiation(NegotiationResult.NegotiationError);
                    return;
                }

                int packetLen = data.GetInt();
                data.SetPosition(pos);

                if (packetLen < BbcommV0MinHeaderLength) {
                    logger.Verbose("Received bad v0 packet: {0}", packetLen, null);
                    EndNegotiation(NegotiationResult.NegotiationError);
                    return;
                }

                // Waits for the whole packet before reading the long header, so the spare field is
                // complete.
                if (data.Remaining() >= packetLen) {
                    ByteBufferInputStream aliveInputStream = new ByteBufferInputStream(data);
                    BbcommV0MessageLongHeader aliveMessage = new BbcommV0MessageLongHeader();
                    try {
                        aliveMessage.streamIn(aliveInputStream);
                    }
                    catch (IOException e1) {
                        logger.Verbose("Failed to stream in header", e1);
                        EndNegotiation(NegotiationResult.NegotiationError);
                        return;
                    }

                    // The spare field announces v1 support: its masked upper bytes must equal the
                    // magic, and the low two bytes carry major and minor.
                    long spare = aliveMessage.spare;
                    // Example: spare 0xBBBB0102 passes the mask test and gives major 1 and minor
                    // 2; spare 0 or any other upper bytes stays on v0.
                    if (spare != 0 && (spare & BbSpareMagicMask) == BbSpareMagic) {
                        // Bits 8 to 15 are the major version and bits 0 to 7 the minor version.
                        short v1MsgPkt1 = (short) ((spare >> 8) & 0xFF);
                        short v1MsgPkt2 = (short) (spare & 0xFF);

                        // A major version of 0 in the magic form is treated as v0.
                        if (v1MsgPkt1 >= 1) {
                            isV0 = false;
                            sessionInfo.setProtocolVersion(new VersionNumber(v1MsgPkt1, v1MsgPkt2, 0, 0));
                            // On failure SendV1ConnectAsk has already called EndNegotiation, so
                            // this just returns.
                            if (SendV1ConnectAsk() != 0) {
                                return;
                            }

                            // Sets v1 framing for the grant: the ALIVE is consumed and the next
                            // step needs a 20-byte v1 header.
                            state = NegotiatorState.ConnectgrantWait;
                            completionStatus.NumConsumed = packetLen;
                            completionStatus.NumNeeded = 20;
                        }
                        else {
                            // Also reached when a spare field with the magic carries major 0.
                            isV0 = true;
                        }
                    }

                    // v0 path: consume the ALIVE, expect a 24-byte v0 header and reply with a v0
                    // CONNECTASK.
                    if (isV0) {
                        completionStatus.NumConsumed = packetLen;
                        completionStatus.NumNeeded = BbcommV0MinHeaderLength;
                        state = NegotiatorState.ConnectgrantWait;
                        SendV0ConnectAsk();
                        return;
                    }

                    HandleV1Message(completionStatus, data);
                }
                else {
                    // Full header present but not the whole packet: asks for the packet length.
                    completionStatus.NumNeeded = packetLen;
                }
            }
            else {
                // Not even a header yet, so it asks for one.
                completionStatus.NumNeeded = BbcommV0MinHeaderLength;
            }
        }

        /// <summary>
        /// Builds and writes the v0 CONNECTASK; returns 0 on success or -1, -2 or -3 after
        /// EndNegotiation has already reported the failure.
        /// </summary>
        private int SendV0ConnectAsk() {
            BbcommV0MessageLongHeader header = new BbcommV0MessageLongHeader {
                packetType = MessageType.CONNECTASK
            };
            // The header's length field is increased by the 28 bytes this message adds to it.
            header.packetLen += 28;
            ConnectAskV0Message connectAskMessage = new ConnectAskV0Message(header);
            connectAskMessage.setProductType(sessionInfo.productType());
            connectAskMessage.setASIDSerialNumber(sessionInfo.asidSn());
            byte[] versionString = null;
            try {
                versionString = FormatWordAlignedBbcommVersionString(appVersion);
            }
            catch (Exception e) {
                logger.Info("Internal error encoding version", e);
                EndNegotiation(NegotiationResult.InternalError);
                return -1;
            }

            connectAskMessage.setVersionString(versionString);

            state = NegotiatorState.ConnectgrantWait;
            try {
                // The process id is optional; if it cannot be read the message is sent without
                // setting it.
                connectAskMessage.setPID(Process.GetCurrentProcess().Id);
            }
            catch (Exception) { /* Ignored */ }

            connectAskMessage.setSignal(PeerSignal);
            ByteBufferOutputStream outputStream = new ByteBufferOutputStream();

            try {
                connectAskMessage.streamOut(outputStream);
            }
            catch (IOException e) {
                logger.Info("failed to streamout message", e);
                EndNegotiation(NegotiationResult.InternalError);
                return -2;
            }

            ByteBuffer[] buff = outputStream.Reset();
            // A failed write ends with IoError, unlike the v1 sender, which reports InternalError.
            if (channel.Write(buff) != WriteStatus.Success) {
                logger.Info("Failed to write on channel", null);
                EndNegotiation(NegotiationResult.IoError);
                return -3;
            }

            // Success here only means the request was written; the grant arrives through
            // ReadCallback.
            return 0;
        }

        /// <summary>
        /// Parses one v1 message (prolog plus payload) and acts on ALIVE, CONNECTGRANT and
        /// SSL_AUTH_RESPONSE; any other type ends the negotiation.
        /// </summary>
        private void HandleV1Message(ReadCompletionStatus completionStatus, ByteBuffer data) {
            int pos = data.Position;
            // A null prolog means either more bytes were requested through completionStatus or the
            // negotiation has already ended.
            MessageProlog prolog = ParseProlog(completionStatus, data);
            if (prolog == null) {
                return;
            }

            long packetNumBytes = (long) prolog.PacketNumBytes;
            // Packets shorter than a 20-byte header or too long for int framing are rejected
            // before any cast to int.
            if (packetNumBytes < 20 || packetNumBytes > int.MaxValue) {
                logger.Verbose("Received bad v1 packet length: {0}", packetNumBytes, null);
                EndNegotiation(NegotiationResult.NegotiationError);
                return;
            }

            // When the payload is not all there, the whole packet length is requested.
            if (data.Remaining() < prolog.PayloadNumBytes) {
                completionStatus.NumNeeded = (int) prolog.PacketNumBytes;
                return;
            }

            MessageType messageType = prolog.MessageType;
            switch (messageType) {
                // By default the ALIVE is consumed and a 20-byte header is awaited next.
                case MessageType.ALIVE:
                    completionStatus.NumConsumed = (int) prolog.PacketNumBytes;
                    completionStatus.NumNeeded = 20;
                    // After a v1 grant this ALIVE is final: compression starts with the bytes
                    // after the packet, everything to the limit is consumed and the negotiation
                    // ends.
                    if (state == NegotiatorState.AliveOrStartTlsWait) {
                        completionStatus.NumNeeded = 0;
                        data.SetPosition(pos + (int) prolog.PacketNumBytes);
                        NegotiationResult result = StartChannelCompressionIfNecessary(data);
                        completionStatus.NumConsumed = data.Limit - pos;
                        EndNegotiation(result);
                    }
                    else if (state == NegotiatorState.AliveWait) {
                        if (SendV1ConnectAsk() != 0) {
                            completionStatus.NumNeeded = 0;
                        }
                    }
                    else {
                        logger.Verbose("Received unexpected keepalive during session negotiation.");
                    }

                    break;
                // After the grant the next message may be a v0-framed START_TLS, so a v0 header
                // size is requested.
                case MessageType.CONNECTGRANT:
                    completionStatus.NumConsumed = (int) prolog.PacketNumBytes;
                    completionStatus.NumNeeded = BbcommV0MinHeaderLength;

                    // A granted compression outside the supported set ends the negotiation before
                    // the payload is read.
                    if (!ValidateGrantedCompression(prolog)) {
                        EndNegotiation(NegotiationResult.NegotiationError);
                        return;
                    }

                    // The payload is read from a separate buffer over the same bytes, so the read
                    // does not move data's own position.
                    ByteBufferInputStream inputStream =
                        new ByteBufferInputStream(ByteBuffer.Wrap(data.Array(), data.Position, (int) prolog.PayloadNumBytes));
                    ConnectMsg connectMsg = new ConnectMsg();
                    try {
                        connectMsg.streamIn(inputStream);
                    }
                    catch (IOException) {
                        logger.Error("Failed to decode the CONNECT GRANT DATA msg", null);
                    }

                    // The literal "null" appears in the log when the peer sends no feature string.
                    string featureStr = "null";
                    if (connectMsg.feature() != null) {
                        featureStr = System.Text.Encoding.UTF8.GetString(connectMsg.feature());
                        AddFeatures(sessionInfo, featureStr);
                    }

                    logger.Info(
                        "Session negotiation completed successfully. Local address: {0}. Remote peer: {1}. Feature(s) returned from peer: {2}",
                        channel.LocalAddress(),
                        channel.RemoteAddress(),
                        featureStr);

                    // v1 grant accepted; now either an ALIVE or a START_TLS is expected.
                    state = NegotiatorState.AliveOrStartTlsWait;
                    break;
                case MessageType.SSL_AUTH_RESPONSE:
                    HandleV1SslAuthResponse(completionStatus, prolog, data);
                    break;
                default:
                    logger.Verbose("Received Unsupported message: {0}", prolog.MessageType, null);
                    EndNegotiation(NegotiationResult.NegotiationError);
                    break;
            }
        }

        /// <summary>
        /// v1 handler for the authorization reply after TLS; the payload is decoded through the
        /// codec instead of a fixed v0 layout.
        /// </summary>
        private void HandleV1SslAuthResponse(
            [NotNull] ReadCompletionStatus completionStatus,
            [NotNull] MessageProlog prolog,
            ByteBuffer data) {
            Precondition.ParameterNotNull(completionStatus, nameof(completionStatus));
            Precondition.ParameterNotNull(prolog, nameof(prolog));

            // Maps the peer's numeric error code to AuthorizationReturnCode; any code outside 0 to
            // 3, including the -1 used below when no error info exists, gives UNDEFINED.
            AuthorizationReturnCode GetReturnCode(int error) {
                switch (error) {
                    case 0: return AuthorizationReturnCode.SUCCESS;
                    case 1: return AuthorizationReturnCode.INTERNAL_ERROR;
                    case 2: return AuthorizationReturnCode.TIMEOUT;
                    case 3: return AuthorizationReturnCode.FAILED;
                    default: return AuthorizationReturnCode.UNDEFINED;
                }
            }

            logger.Debug($"{nameof(ApiClientSessionNegotiator)}::{nameof(HandleV1SslAuthResponse)}");
            // Outside SslAuthResponseWait nothing is consumed and the negotiation ends.
            if (state != NegotiatorState.SslAuthResponseWait) {
                logger.Warning("Received unexpected SSL_AUTH_RESPONSE message");
                completionStatus.NumConsumed = 0;
                EndNegotiation(NegotiationResult.NegotiationError);
                return;
            }

            // On a decode failure response stays null and deserialized becomes false, which leads
            // to the failure path below.
            SslAuthResponse response = null;
            bool deserialized = true;
            try {
                response = codec.DecodeResponse<SslAuthResponse>(data);
            }
            catch (EncodingErrorException e) {
                logger.Warning("Failed to decode SSL_AUTH_RESPONSE", e);
                deserialized = false;
            }

            // On success the client id and serial number are stored and the next expected message
            // is a v0-sized STOP_TLS or ALIVE.
            if (deserialized && response.IsAuthSuccess()) {
                SslAuthSuccess success = response.authSuccess();
                sessionInfo.d_asid = (int) success.asId();
                sessionInfo.d_asidSn = (int) success.asIdSn();
                completionStatus.NumNeeded = BbcommV0MinHeaderLength;
                completionStatus.NumConsumed = (int) prolog.PacketNumBytes;
                state = NegotiatorState.AliveOrStopTlsWait;
                logger.Info(
                    "Passed Authorization Serial Number: {0}, ClientId: {1} for {2}",
                    sessionInfo.d_asid,
                    sessionInfo.d_asidSn,
                    sessionInfo.d_peerAddress);
                return;
            }

            // With no decoded response or no error info, the code falls back to -1 and maps to
            // UNDEFINED.
            ErrorInfo errorInfo = response?.authError();
            AuthorizationReturnCode returnCode = GetReturnCode(errorInfo?.code() ?? -1);

            // Nothing further is requested since the negotiation is about to end.
            completionStatus.NumNeeded = 0;
            ProcessSslAuthFailureResponse(returnCode, errorInfo);
        }

        /// <summary>
        /// Shared failure path for both v0 and v1 authorization replies; the ErrorInfo, if any, is
        /// passed on to the negotiation callback.
        /// </summary>
        private void ProcessSslAuthFailureResponse(AuthorizationReturnCode errorCode,
            [CanBeNull] ErrorInfo errorInfo) {
            // UNDEFINED keeps this generic text; any other code uses its enum name as the reason.
            string reason = "Failed SSL Authorization!";
            if (errorCode != AuthorizationReturnCode.UNDEFINED) {
                reason = errorCode.ToString();
            }

            if (errorInfo != null) {
                logger.Warning("{0} Reason: {1}", reason, errorInfo);
            }
            else {
                logger.Warning(reason);
            }

            EndNegotiation(NegotiationResult.NegotiationError, errorInfo);
        }

        /// <summary>
        /// Parses CRLF-separated key:value lines from the peer into sessionInfo; bad lines are
        /// logged and skipped, not treated as errors.
        /// </summary>
        private void AddFeatures(SessionInfo sessionInfo, string feature) {
            // Empty lines, such as a trailing CRLF, are dropped.
            string[] features = feature.Split(new[] { "\r\n" },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (string f in features) {
                string[] keyValue = f.Split(':');
                // Exactly one colon is required, so a value containing a colon, as in "url:a:b",
                // is rejected.
                if (keyValue.Length != 2) {
                    logger.Warning("Illegal formatted feature. Couldn't parse {0} in\n {1}", f,
                        feature);
                    continue;
                }

                keyValue[0] = keyValue[0].Trim();
                keyValue[1] = keyValue[1].Trim();
                // Example: " compress : zlib " is stored as compress and zlib, while "key:" is
                // rejected because its value is empty after trimming.
                if (keyValue[0].Length == 0 || keyValue[1].Length == 0) {
                    logger.Warning(
                        "Illegal formatted feature. Couldn't parse key/value from {0} in\n{1}",
                        f, feature);
                    continue;
                }

                sessionInfo.addFeature(keyValue[0], keyValue[1]);
            }
        }

        /// <summary>
        /// Reads a v1 fixed header, then the prolog whose size the header gives; returns null both
        /// when more bytes are needed and after a decode failure.
        /// </summary>
        private MessageProlog ParseProlog(ReadCompletionStatus completionStatus, ByteBuffer data) {
            MessageProlog prolog = null;
            // 20 bytes is the v1 fixed header size used throughout this class.
            if (data.Remaining() >= 20) {
                int pos = data.Position;
                ByteBufferInputStream headerStream = new ByteBufferInputStream(data);
                MessageHeader header = new MessageHeader();
                try {
                    header.streamIn(headerStream);
                }
                catch (IOException e) {
                    logger.Verbose("could not stream in v1 header: ", e);
                    EndNegotiation(NegotiationResult.NegotiationError);
                    return null;
                }

                // Rewinds data to the packet start; the prolog is then read from the same header
                // stream.
                data.SetPosition(pos);
                // The prolog size is given in 4-byte words; for example 7 words needs 28 bytes.
                if (data.Remaining() >= header.prologNumWords() * 4) {
                    prolog = new MessageProlog();
                    try {
                        prolog.streamIn(headerStream);
                    }
                    catch (IOException e) {
                        logger.Verbose("could not stream in prolog", e);
                        EndNegotiation(NegotiationResult.NegotiationError);
                        return null;
                    }
                }
                else {
                    // Asks for the whole prolog length before trying again.
                    completionStatus.NumNeeded = header.prologNumWords() * 4;
                }
            }
            else {
                // Not even a full fixed header has arrived.
                completionStatus.NumNeeded = 20;
            }

            return prolog;
        }

        /// <summary>
        /// Builds a v1 CONNECTASK: prolog with service code 9u, compression and version options,
        /// and a ConnectMsg body; returns 0 or a negative code after EndNegotiation.
        /// </summary>
        private int SendV1ConnectAsk() {
            MessageProlog prolog = new MessageProlog {
                MessageType = MessageType.CONNECTASK,
                ServiceCode = 9u
            };

            // Advertises the supported compressions so the grant can name one of them.
            AppendEncodingCompressionOptions(prolog);
            byte[] versionString = null;
            try {
                versionString = FormatWordAlignedBbcommVersionString(appVersion);
            }
            catch (IOException e) {
                logger.Verbose("Internal error encoding version", e);
                EndNegotiation(NegotiationResult.InternalError);
                return -1;
            }

            // Option 3 carries the word-aligned version string; the last argument is its length in
            // 4-byte words.
            RawOption rawOption = new RawOption(3, versionString,
                versionString.Length / 4);
            prolog.AppendOption(rawOption);

            ConnectMsg connectMsg = new ConnectMsg();
            try {
                // The process id is optional; a failure to read it is ignored.
                connectMsg.Pid = Process.GetCurrentProcess().Id;
            }
            catch (Exception) { /* Ignored */ }

            connectMsg.Signal = PeerSignal;
            connectMsg.setProductType(sessionInfo.productType());
            try {
                connectMsg.setFeature(localFeatures);
                logger.Verbose("Feature String sent to peer:{0}", localFeatures);
            }
            catch (Exception e) {
                logger.Verbose("Internal error encoding feature string", e);
                EndNegotiation(NegotiationResult.InternalError);
                return -1;
            }

            // The prolog must carry the body length before it is written, since the peer frames
            // the message from it.
            prolog.PayloadNumBytes = connectMsg.dataLength();
            ByteBufferOutputStream outputStream = new ByteBufferOutputStream();

            try {
                // Prolog and body are written into one output stream so they are sent in a single
                // Write.
                prolog.streamOut(outputStream);
                connectMsg.streamOut(outputStream);
            }
            catch (IOException e) {
                logger.Verbose("failed to stream out message", e);
                EndNegotiation(NegotiationResult.InternalError);
                return -2;
            }

            ByteBuffer[] buff = outputStream.Reset();
            // A failed write ends with InternalError.
            if (channel.Write(buff) != WriteStatus.Success) {
                logger.Verbose("Failed to write on channel", null);
                EndNegotiation(NegotiationResult.InternalError);
                return -3;
            }

            return 0;
        }

        /// <summary>
        /// Marks the negotiation Complete before calling back, so a later failed read is not
        /// reported a second time by ReadCallback.
        /// </summary>
        private void EndNegotiation(NegotiationResult result, ErrorInfo errorInfo = null) {
            logger.Verbose("Negotiation completed with status: {0}.", result);
            // The callback receives the channel with whatever stream is current at this point:
            // raw, TLS or zlib.
            state = NegotiatorState.Complete;
            negotiationCb(result, channel, sessionInfo, errorInfo);
        }

        /// <summary>
        /// Adds a supported-encodings option listing SupportedCompressions to the outgoing prolog.
        /// </summary>
        private void AppendEncodingCompressionOptions(MessageProlog prolog) {
            Compression[] compressions = SupportedCompressions;
            MessageOptionSupportedEncodings encodingOptions = new MessageOptionSupportedEncodings();
            // The join string is built only when verbose logging is on.
            if (Logger.IsLoggable(TraceLevel.Verbose)) {
                logger.Verbose($"Will send {nameof(MessageType.CONNECTASK)} with supported " +
                    $"compressions: {string.Join(", ", compressions)}");
            }

            encodingOptions.AddCompressions(compressions);
            prolog.AppendOption(encodingOptions);
        }

        /// <summary>
        /// Reads the compression chosen by the peer from option 10 of the grant prolog and records
        /// it in sessionInfo.
        /// </summary>
        private bool ValidateGrantedCompression(MessageProlog prolog) {
            RawOption compressionOption = prolog.FindRawOption(10);
            // Without the option the grant is accepted and sessionInfo.compression keeps its
            // current value.
            if (compressionOption == null) {
                return true;
            }

            MessageOptionSupportedEncodings option =
                MessageOptionSupportedEncodings.FromOptionPayload(compressionOption.data());
            logger.Verbose("Gotten compression option on {0}: {1}", MessageType.CONNECTGRANT, option);

            Compression compression;
            try {
                compression = option.GetActiveCompression();
            }
            catch (InvalidOperationException e) {
                logger.Error("Failed to validate granted compression", e);
                return false;
            }

            // Recorded before the support check, so an unsupported value is still stored when
            // false is returned.
            sessionInfo.compression = compression;
            logger.Verbose("Compression used: {0}", sessionInfo.compression);
            // Accepts None or any value from SupportedCompressions.
            return IsSupportedCompression(sessionInfo.compression);
        }

        /// <summary>
        /// Wraps the channel stream in a zlib stream when a compression other than None was
        /// granted; called once the handshake is done.
        /// </summary>
        private NegotiationResult StartChannelCompressionIfNecessary(ByteBuffer remainingBytes) {
            Compression compression = sessionInfo.compression;
            // With None the channel stream is left as it is and Success is returned.
            if (compression != Compression.None) {
                try {
                    logger.Info("Creating compressed channel: {0}", compression);
                    // Bytes from the buffer's position to its limit are passed in as starting
                    // input, so data already read after the final handshake message reaches the
                    // compressed stream instead of being lost.
                    channel.Stream = new Infrastructure.Compression.Zlib.ZlibStream(channel.Stream, 9, false, false, remainingBytes.Array(),
                        remainingBytes.Position, remainingBytes.Remaining());
                }
                catch (InvalidOperationException e) {
                    logger.Error("Failed to create a compressed channel", e);
                    return NegotiationResult.InternalError;
                }
            }

            return NegotiationResult.Success;
        }
    }
}
