/*
 * Drives the SOCKS5 handshake over a channel that is already connected to the proxy, using the
 * channel's callback-based reads. Connect sends the greeting and starts a timed read; ReadCallback
 * then dispatches on State to HandleHelloReply, which sends the request built by ConnectRequest,
 * or to HandleConnectReply, which ends the negotiation. Each handler reports through
 * ReadCompletionStatus how many bytes it used and asks for more when the reply is short. Send,
 * ReadNext and the reply handlers route every error to Fail, whose state check keeps the callback
 * to a single call.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Talrotrolp.Bravelor.Internal.AdminEvents;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Logging;

using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Implementation
{
    /// <summary>
    /// Asks a SOCKS5 proxy (RFC 1928), with no authentication, to connect the channel to the
    /// destination address. The state runs Initial, HelloWait, ConnectWait and ends in
    /// ConnectSuccess or Failure; the callback is called once, when it ends. Bytes after the
    /// proxy's reply stay in the channel for the next reader.
    /// </summary>
    internal class Socks5Negotiator : ISocks5Negotiator
    {
        private const byte Version = 0x05;
        private const byte MethodNoAuthentication = 0x00;
        private const byte CommandConnect = 0x01;
        private const byte Reserved = 0x00;
        private const byte AddressTypeIpv4 = 0x01;
        private const byte AddressTypeDomainName = 0x03;
        private const byte AddressTypeIpv6 = 0x04;
        private const byte ReplySucceeded = 0x00;
        /// <summary>
        /// The hello reply is the version byte and the chosen method.
        /// </summary>
        private const int HelloReplyLength = 2;
        // Version, reply, reserved, address type and the first address byte, which for a domain
        // name is its length.
        private const int ConnectReplyMinLength = 5;

        private readonly ICbChannel channel;
        private readonly ServerAddressImpl destinationAddress;
        private readonly Logger logger;
        private Socks5NegotiatorCallback callback;
        /// <summary>
        /// One deadline for the whole negotiation; each read gets only the time left. With a 5000
        /// ms timeout and a hello reply after 1200 ms, the connect reply read gets about 3800 ms.
        /// </summary>
        private DateTime expiryTime;

        public Socks5Negotiator(ICbChannel channel, ServerAddressImpl destinationAddress, LoggerCreator loggerCreator)
        {
            this.channel = channel;
            this.destinationAddress = destinationAddress;
            this.logger = loggerCreator.Create(nameof(Socks5Negotiator));
            State = Socks5NegotiatorState.Initial;
        }

        public Socks5NegotiatorState State { get; private set; }

        public void Connect(Socks5NegotiatorCallback cb, int timeoutMillis)
        {
            // The callback is stored before anything is sent, because a failing Send already calls
            // Fail, which calls it.
            callback = cb;
            expiryTime = DateTime.Now.AddMilliseconds(timeoutMillis);
            // HelloWait is set before the write so that ReadCallback, which ignores other states,
            // accepts the reply.
            State = Socks5NegotiatorState.HelloWait;
            // One method offered: no authentication.
            var hello = new byte[] { Version, 1, MethodNoAuthentication };
            // A false result means Fail has already run, so no read is started.
            if (Send(hello))
            {
                ReadNext(HelloReplyLength);
            }
        }

        private bool Send(byte[] bytes)
        {
            var status = channel.Write(ByteBuffer.Wrap(bytes));
            if (status != WriteStatus.Success)
            {
                Fail(CbChannelConnectorStatus.Failure, "Failed to write to SOCKS5 proxy: " + status);
                return false;
            }
            return true;
        }

        private bool ReadNext(int numBytes)
        {
            var timeoutMillis = (long)expiryTime.Subtract(DateTime.Now).TotalMilliseconds;
            // Errors that TimedRead reports itself end the negotiation here; the data comes
            // through ReadCallback.
            var status = channel.TimedRead(numBytes, timeoutMillis, ReadCallback);
            if (status == ReadStatus.Timeout)
            {
                Fail(CbChannelConnectorStatus.Timeout, "SOCKS5 negotiation timed out");
                return false;
            }
            if (status != ReadStatus.Success)
            {
                Fail(CbChannelConnectorStatus.Failure, "Failed to read from SOCKS5 proxy: " + status);
                return false;
            }
            return true;
        }

        private void ReadCallback(ReadStatus readStatus, ReadCompletionStatus completionStatus, ByteBuffer data)
        {
            // Consuming nothing and needing nothing is the default, so every path that returns
            // early without setting these ends the read request and leaves the bytes in the
            // channel.
            completionStatus.NumConsumed = 0;
            completionStatus.NumNeeded = 0;
            // Calls that arrive after the negotiation has ended, or before Connect, are ignored.
            if (State != Socks5NegotiatorState.HelloWait && State != Socks5NegotiatorState.ConnectWait)
            {
                return;
            }
            if (readStatus == ReadStatus.Timeout)
            {
                Fail(CbChannelConnectorStatus.Timeout, "SOCKS5 negotiation timed out");
                return;
            }
            if (readStatus != ReadStatus.Success)
            {
                Fail(CbChannelConnectorStatus.Failure, "SOCKS5 proxy closed the connection: " + readStatus);
                return;
            }

            if (State == Socks5NegotiatorState.HelloWait)
            {
                HandleHelloReply(completionStatus, data);
            }
            else
            {
                HandleConnectReply(completionStatus, data);
            }
        }

        private void HandleHelloReply(ReadCompletionStatus completionStatus, ByteBuffer data)
        {
            // A short reply is not an error: NumNeeded asks the channel to call back once two
            // bytes are buffered, and nothing is consumed.
            if (data.Remaining() < HelloReplyLength)
            {
                completionStatus.NumNeeded = HelloReplyLength;
                return;
            }
            var version = data.Get();
            var method = data.Get();
            // The two bytes are consumed before they are checked, so a refused reply does not stay
            // in the channel.
            completionStatus.NumConsumed = HelloReplyLength;
            if (version != Version || method != MethodNoAuthentication)
            {
                Fail(CbChannelConnectorStatus.Failure,
                     "SOCKS5 proxy refused the authentication method, version: " + version + " method: " + method);
                return;
            }

            // The state moves to ConnectWait before the request is sent, so the next ReadCallback
            // goes to HandleConnectReply; this read request ends because NumNeeded stays 0, and
            // ReadNext starts a new one for the connect reply.
            State = Socks5NegotiatorState.ConnectWait;
            if (Send(ConnectRequest()))
            {
                ReadNext(ConnectReplyMinLength);
            }
        }

        private void HandleConnectReply(ReadCompletionStatus completionStatus, ByteBuffer data)
        {
            if (data.Remaining() < ConnectReplyMinLength)
            {
                completionStatus.NumNeeded = ConnectReplyMinLength;
                return;
            }
            // Bytes are peeked by absolute index without moving the position, so when more are
            // needed the buffer is left as it was for the next call.
            var pos = data.Position;
            var version = data.Get(pos);
            var reply = data.Get(pos + 1);
            var addressType = data.Get(pos + 3);
            int addressLength;
            switch (addressType)
            {
                case AddressTypeIpv4:
                    addressLength = 4;
                    break;
                case AddressTypeIpv6:
                    addressLength = 16;
                    break;
                case AddressTypeDomainName:
                    // For a domain name the first address byte is its length, so a 10-byte name
                    // gives an address length of 11.
                    addressLength = 1 + data.Get(pos + 4);
                    break;
                default:
                    Fail(CbChannelConnectorStatus.Failure, "SOCKS5 proxy sent an unknown address type: " + addressType);
                    return;
            }
            // The bound address and port end the reply.
            var replyLength = 4 + addressLength + 2;
            // Totals: IPv4 gives 10 bytes, IPv6 22, and a 10-byte name 17. The first 5 bytes asked
            // for may not be enough, so NumNeeded is raised to the full length.
            if (data.Remaining() < replyLength)
            {
                completionStatus.NumNeeded = replyLength;
                return;
            }
            completionStatus.NumConsumed = replyLength;

            // Version and reply code are checked only once the whole reply is there, so a refusal
            // is consumed just like a success.
            if (version != Version || reply != ReplySucceeded)
            {
                Fail(CbChannelConnectorStatus.Failure,
                     "SOCKS5 proxy could not connect to " + destinationAddress + ", reply: " + reply);
                return;
            }

            State = Socks5NegotiatorState.ConnectSuccess;
            logger.Verbose("SOCKS5 proxy connected to {0}", destinationAddress);
            // No error info on success; Fail passes one built from its description.
            callback(CbChannelConnectorStatus.Success, null);
        }

        /// <summary>
        /// An IPv4 or IPv6 literal is sent as an address; any other host is sent as a name for
        /// the proxy to resolve.
        /// </summary>
        private byte[] ConnectRequest()
        {
            byte[] address;
            byte addressType;
            IPAddress ipAddress;
            if (IPAddress.TryParse(destinationAddress.Host, out ipAddress))
            {
                address = ipAddress.GetAddressBytes();
                // TryParse also accepts IPv6 literals, which give 16 address bytes and the IPv6
                // type.
                addressType = ipAddress.AddressFamily == AddressFamily.InterNetworkV6 ? AddressTypeIpv6 : AddressTypeIpv4;
            }
            else
            {
                var name = Encoding.ASCII.GetBytes(destinationAddress.Host);
                address = new byte[name.Length + 1];
                // A name is sent as its length byte followed by its ASCII bytes.
                address[0] = (byte)name.Length;
                Array.Copy(name, 0, address, 1, name.Length);
                addressType = AddressTypeDomainName;
            }

            var request = new byte[4 + address.Length + 2];
            request[0] = Version;
            request[1] = CommandConnect;
            request[2] = Reserved;
            request[3] = addressType;
            Array.Copy(address, 0, request, 4, address.Length);
            request[request.Length - 2] = (byte)(destinationAddress.Port >> 8);
            request[request.Length - 1] = (byte)destinationAddress.Port;
            return request;
        }

        private void Fail(CbChannelConnectorStatus status, string description)
        {
            // Errors after the negotiation has ended are dropped without logging.
            if (State == Socks5NegotiatorState.Failure || State == Socks5NegotiatorState.ConnectSuccess)
            {
                return;
            }
            State = Socks5NegotiatorState.Failure;
            logger.Warning("SOCKS5 negotiation with proxy for {0} failed: {1}", destinationAddress, description);
            callback(status, AdminEventsUtil.CreateIoErrorInfo(description));
        }
    }
}
