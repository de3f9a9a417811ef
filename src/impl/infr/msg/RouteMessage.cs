/*
 * Builds and reads a binary route message. The message is a header of three ints (source ip,
 * source port, route count) followed by one four-int entry (service code, status, address, port)
 * per route. RouteMessageFormatter buffers entries while counting them in its header, and data()
 * emits the header followed by the entries. RouteMessageIterator reads the header when constructed
 * and one entry per next() call. For two added entries, data() holds 3 + 2 × 4 = 11 ints.
 */
using System.IO;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    class RouteMessage
    {
        /// <summary>
        /// Used as the default source and route address by both reset methods and by the formatter.
        /// </summary>
        private const int localHost = 0x7F000001;  // 127.0.0.1
        /// <summary>
        /// Default port, used in the same places as localHost.
        /// </summary>
        private const int localPort = 1;
        /// <summary>
        /// Values stored in a route status int; reset uses DOWN.
        /// </summary>
        public class RouteStatus
        {
            public const int DOWN = 0;
            public const int UP = 1;
        }

        public class RouteMessageIterator
        {
            /// <summary>
            /// Reads the header immediately, so the stream must be positioned at the start of a
            /// message; a read failure here propagates to the caller, unlike in next().
            /// </summary>
            public RouteMessageIterator(ByteBufferInputStream bbis)
            {
                d_header = new RouteMessageHeader();

                d_bbis = bbis;
                d_currCount = 0;
                d_header.streamIn(d_bbis);
            }

            /// <summary>
            /// Moves to the next entry and returns true. It returns false once numRoutes entries
            /// have been consumed, or when a read fails with IOException. The count rises before
            /// the read, so a failed read still uses up one of the numRoutes attempts.
            /// </summary>
            public virtual bool next()
            {
                // No exception guarantee

                if (d_currCount >= d_header.numRoutes()) {
                    return false;
                }

                d_currCount++;

                try {
                    // The same entry object is reused for every route. Resetting it first means a
                    // partial read leaves defaults, not the previous route's values, in the fields
                    // it did not reach.
                    d_currEntry.reset();
                    d_currEntry.streamIn(d_bbis);
                    return true;
                }
                catch (IOException) {
                    return false;
                }
            }

            /// <summary>
            /// Accessors read the current entry, which holds reset defaults before the first next()
            /// and is meaningful only after next() returned true.
            /// </summary>
            public virtual int serviceCode()
            {
                return d_currEntry.serviceCode();
            }

            public virtual int routeStatus()
            {
                return d_currEntry.routeStatus();
            }

            public virtual int routeAddress()
            {
                return d_currEntry.routeAddress();
            }

            public virtual int routePort()
            {
                return d_currEntry.routePort();
            }

            public virtual int numRoutes()
            {
                return d_header.numRoutes();
            }

            private ByteBufferInputStream d_bbis;
            private RouteMessageHeader d_header;
            /// <summary>
            /// The field initializer creates the entry before the constructor body reads the
            /// header.
            /// </summary>
            private RouteMessageEntry d_currEntry = new RouteMessageEntry();
            private int d_currCount;
        }

        public class RouteMessageEntry
        {
            public RouteMessageEntry()
            {
                // NOTHROW
                reset();
            }

            public virtual void updateRouteMessageEntry(int serviceCode,
                int routeStatus, int routeAddress, int routePort)
            {
                d_serviceCode = serviceCode;
                d_routeStatus = routeStatus;
                d_routeAddress = routeAddress;
                d_routePort = routePort;
            }

            /// <summary>
            /// Reads fields in the order streamOut writes them; the format carries no tags, so both
            /// must change together.
            /// </summary>
            public virtual void streamIn(ByteBufferInputStream bbis)
            {
                // No exception guarantee

                d_serviceCode = bbis.readInt();
                d_routeStatus = bbis.readInt();
                d_routeAddress = bbis.readInt();
                d_routePort = bbis.readInt();
            }

            public virtual void streamOut(ByteBufferOutputStream bbos)
            {
                // No exception guarantee

                bbos.writeInt(d_serviceCode);
                bbos.writeInt(d_routeStatus);
                bbos.writeInt(d_routeAddress);
                bbos.writeInt(d_routePort);
            }

            public virtual void reset()
            {
                d_serviceCode = 0;
                d_routeStatus = RouteStatus.DOWN;
                d_routeAddress = localHost;
                d_routePort = localPort;
            }

            public virtual int serviceCode()
            {
                return d_serviceCode;
            }

            public virtual int routeStatus()
            {
                return d_routeStatus;
            }
            public virtual int routeAddress()
            {
                return d_routeAddress;
            }
            public virtual int routePort()
            {
                return d_routePort;
            }

            private int d_serviceCode;
            private int d_routeStatus;
            private int d_routeAddress;
            private int d_routePort;
        }

        public sealed class RouteMessageHeader
        {
            public RouteMessageHeader()
            {
                reset();
            }

            /// <summary>
            /// Adds one to the route count; the formatter calls it once for each entry it adds.
            /// </summary>
            public void addRouteMessageHeader()
            {
                d_numRoutes++;
            }

            public void updateRouteMessageHeader(int sourceIp, int sourcePort,
                int numRoutes)
            {
                d_sourceIp = sourceIp;
                d_sourcePort = sourcePort;
                d_numRoutes = numRoutes;
            }
            /// <summary>
            /// Reads the three header fields in the same order streamOut writes them.
            /// </summary>
            public void streamIn(ByteBufferInputStream bbis)
            {
                d_sourceIp = bbis.readInt();
                d_sourcePort = bbis.readInt();
                d_numRoutes = bbis.readInt();
            }

            public void streamOut(ByteBufferOutputStream bbos)
            {
                bbos.writeInt(d_sourceIp);
                bbos.writeInt(d_sourcePort);
                bbos.writeInt(d_numRoutes);
            }

            public void reset()
            {
                d_sourceIp = localHost;
                d_sourcePort = localPort;
                d_numRoutes = 0;
            }

            public int sourceIp()
            {
                return d_sourceIp;
            }
            public int sourcePort()
            {
                return d_sourcePort;
            }

            public int numRoutes()
            {
                return d_numRoutes;
            }

            private int d_sourceIp;
            private int d_sourcePort;
            private int d_numRoutes;
        }

        public class RouteMessageFormatter
        {
            public RouteMessageFormatter()
            {
                d_bbos = new ByteBufferOutputStream();
                d_routeMessageHeader = new RouteMessageHeader();
                d_routeMessageEntry = new RouteMessageEntry();
            }

            /// <summary>
            /// Each entry gets the local address and port; only the service code and status come
            /// from the caller. The entry is written to the buffer at once, so the shared
            /// d_routeMessageEntry can be reused on the next call.
            /// </summary>
            public virtual void addEntry(int serviceCode, int status)
            {
                // No exception guarantee

                d_routeMessageHeader.addRouteMessageHeader();

                d_routeMessageEntry.updateRouteMessageEntry(
                        serviceCode,
                        status,
                        localHost,
                        localPort);

                d_routeMessageEntry.streamOut(d_bbos);
            }

            /// <summary>
            /// Starts a new message by setting the route count back to 0 and dropping buffered
            /// entries; without it, later addEntry calls append to the previous message.
            /// </summary>
            public virtual void clear()
            {
                d_routeMessageHeader.reset();
                d_bbos.clear();
            }

            /// <summary>
            /// Builds a fresh stream on each call, writing the header first so its count covers
            /// every entry added so far, then the buffered entries. The formatter's own state is
            /// left unchanged. Source ip and port are always the reset defaults, because the
            /// formatter never calls updateRouteMessageHeader.
            /// </summary>
            public virtual ByteBufferOutputStream data()
            {
                ByteBufferOutputStream bbos = new ByteBufferOutputStream();
                d_routeMessageHeader.streamOut(bbos);
                bbos.writeBytes(d_bbos);
                return bbos;
            }

            private RouteMessageHeader d_routeMessageHeader;
            private RouteMessageEntry d_routeMessageEntry;
            private ByteBufferOutputStream d_bbos;
        };
    }
}
