using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// One client of the stand-in server. The server speaks first (V0 ALIVE whose spare asks for
    /// protocol v1), reads the V1 CONNECTASK, grants it, optionally switches to TLS, ends the
    /// handshake with an ALIVE and then reads V1 messages until the client goes.
    /// </summary>
    internal class ServerConnection
    {
        // BB BB magic in the spare field, then major 1, minor 0: the client goes on in v1.
        private const long V1Spare = 0xBBBB0100;
        private const uint ConnectServiceCode = 9u;
        private const int V0LongHeaderLength = 88;

        private readonly PlatformServer d_server;
        private readonly TcpClient d_client;
        private readonly object d_writeLock = new object();
        private Stream d_stream;
        private Thread d_thread;

        public ServerConnection(PlatformServer server, TcpClient client)
        {
            d_server = server;
            d_client = client;
            d_stream = client.GetStream();
        }

        /// <summary>
        /// The product type the client gave in CONNECTASK (11 consumer, 9 publisher).
        /// </summary>
        public long ProductType { get; private set; }

        /// <summary>
        /// The feature string the client gave in CONNECTASK.
        /// </summary>
        public string ClientFeatures { get; private set; }

        public void Start()
        {
            d_thread = new Thread(Run) { IsBackground = true, Name = "PlatformServer." + d_client.Client.RemoteEndPoint };
            d_thread.Start();
        }

        public void Close()
        {
            d_client.Close();
            if (d_thread != null && d_thread != Thread.CurrentThread)
            {
                d_thread.Join();
            }
        }

        /// <summary>
        /// Sends a V1 message: the prolog, the payload (null for none) and its padding.
        /// </summary>
        public void Send(MessageProlog prolog, byte[] payload)
        {
            prolog.PayloadNumBytes = payload != null ? payload.Length : 0;
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            prolog.streamOut(output);
            if (payload != null)
            {
                output.WriteBytes(payload);
                output.WritePadding(prolog.PaddingNumBytes);
            }
            Write(output);
        }

        public override string ToString()
        {
            return "connection " + d_client.Client.RemoteEndPoint;
        }

        private void Run()
        {
            string name = ToString();
            try
            {
                Negotiate();
                d_server.Write("{0}: session up ({1})", name, d_stream is SslStream ? "TLS" : "TCP");
                while (true)
                {
                    byte[] packet = ReadPacket();
                    if (packet == null)
                    {
                        break;
                    }
                    if (packet[0] != MessageProlog.CurrentMajorVersion)
                    {
                        // After the handshake only v1 packets are read; others are skipped, as the
                        // client does.
                        continue;
                    }
                    MessageProlog prolog = ReadProlog(packet, out byte[] payload);
                    d_server.Dispatch(this, prolog, payload);
                }
                d_server.Write("{0}: closed by the client", name);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException
                                      || e is AuthenticationException)
            {
                d_server.Write("{0}: closed ({1})", name, e.Message);
            }
            finally
            {
                d_client.Close();
                d_server.Remove(this);
            }
        }

        private void Negotiate()
        {
            BbcommV0MessageLongHeader alive = new BbcommV0MessageLongHeader();
            alive.packetType = MessageType.ALIVE;
            alive.spare = V1Spare;
            WriteV0(alive);

            byte[] packet = ReadPacket();
            if (packet == null)
            {
                throw new IOException("closed before CONNECTASK");
            }
            if (packet[0] < 1)
            {
                throw new IOException("expected a V1 CONNECTASK");
            }
            MessageProlog ask = ReadProlog(packet, out byte[] askPayload);
            if (ask.MessageType != MessageType.CONNECTASK)
            {
                throw new IOException("expected CONNECTASK, got " + ask.MessageType);
            }
            ConnectMsg clientConnect = new ConnectMsg();
            clientConnect.streamIn(new ByteBufferInputStream(ByteBuffer.Wrap(askPayload)));
            ProductType = clientConnect.productType();
            ClientFeatures = clientConnect.feature() != null ? System.Text.Encoding.UTF8.GetString(clientConnect.feature()) : "";

            // No SUPPORTED_ENCODINGS option: the channel stays uncompressed.
            MessageProlog grant = new MessageProlog(MessageType.CONNECTGRANT, ConnectServiceCode);
            ConnectMsg serverConnect = new ConnectMsg();
            serverConnect.setFeature(d_server.Features);
            ByteBufferOutputStream connectOutput = new ByteBufferOutputStream();
            serverConnect.streamOut(connectOutput);
            Send(grant, ToArray(connectOutput));

            if (d_server.Certificate != null)
            {
                StartTls();
                // A V0 ALIVE under TLS ends the handshake; the session stays encrypted.
                alive.spare = 0;
                WriteV0(alive);
                return;
            }
            Send(new MessageProlog(MessageType.ALIVE, ConnectServiceCode), null);
        }

        /// <summary>
        /// V0 START_TLS, the TLS 1.2 handshake as server, then a V0 SSL_AUTH_RESPONSE with code
        /// SUCCESS under TLS.
        /// </summary>
        private void StartTls()
        {
            BbcommV0MessageLongHeader startTls = new BbcommV0MessageLongHeader();
            startTls.packetType = MessageType.START_TLS;
            WriteV0(startTls);

            SslStream sslStream = new SslStream(d_stream, false);
            sslStream.AuthenticateAsServer(d_server.Certificate, false, SslProtocols.Tls12, false);
            d_stream = sslStream;

            BbcommV0MessageShortHeader header = new BbcommV0MessageShortHeader();
            header.setPacketType(MessageType.SSL_AUTH_RESPONSE);
            header.setPacketLen(SslAuthResponseMessage.PACKET_LEN);
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            header.streamOut(output);
            output.WriteInt(0);
            output.WriteInt((int)AuthorizationReturnCode.SUCCESS);
            output.WriteInt(0);
            output.WriteInt(0); // client serial number
            output.WriteInt(0); // client id
            Write(output);
        }

        private void WriteV0(BbcommV0MessageLongHeader header)
        {
            header.packetLen = V0LongHeaderLength;
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            header.streamOut(output);
            Write(output);
        }

        private void Write(ByteBufferOutputStream output)
        {
            byte[] bytes = ToArray(output);
            lock (d_writeLock)
            {
                d_stream.Write(bytes, 0, bytes.Length);
                d_stream.Flush();
            }
        }

        private static byte[] ToArray(ByteBufferOutputStream output)
        {
            MemoryStream bytes = new MemoryStream();
            foreach (ByteBuffer buffer in output.Reset())
            {
                bytes.Write(buffer.Array(), buffer.Position, buffer.Remaining());
            }
            return bytes.ToArray();
        }

        private static MessageProlog ReadProlog(byte[] packet, out byte[] payload)
        {
            MessageProlog prolog = new MessageProlog();
            prolog.streamIn(new ByteBufferInputStream(ByteBuffer.Wrap(packet)));
            payload = new byte[prolog.PayloadNumBytes];
            Array.Copy(packet, prolog.PrologNumWords * 4, payload, 0, payload.Length);
            return prolog;
        }

        /// <summary>
        /// Reads one whole packet, V0 or V1: both carry the packet length in bytes 4-7. Returns
        /// null when the client has closed the connection.
        /// </summary>
        private byte[] ReadPacket()
        {
            byte[] start = new byte[8];
            if (!ReadFully(start, 0, start.Length, true))
            {
                return null;
            }
            int length = ByteBuffer.Wrap(start).GetInt(4);
            if (length < start.Length)
            {
                throw new IOException("bad packet length " + length);
            }
            byte[] packet = new byte[length];
            Array.Copy(start, packet, start.Length);
            ReadFully(packet, start.Length, length - start.Length, false);
            return packet;
        }

        private bool ReadFully(byte[] buffer, int offset, int count, bool eofAllowed)
        {
            int done = 0;
            while (done < count)
            {
                int n = d_stream.Read(buffer, offset + done, count - done);
                if (n <= 0)
                {
                    if (eofAllowed && done == 0)
                    {
                        return false;
                    }
                    throw new EndOfStreamException();
                }
                done += n;
            }
            return true;
        }
    }
}
