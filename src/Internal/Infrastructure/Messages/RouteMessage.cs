using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using System.IO;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    internal class RouteMessage
    {
        private const int localHost = 0x7F000001;
        /// <summary>
        /// Default port paired with localHost; every entry written by
        /// RouteMessageFormatter.addEntry carries this port.
        /// </summary>
        private const int localPort = 1;

        public RouteMessage()
        {
        }


        ///
        // - When out-bound, it is up to the service provider to ensure that
        //   it sends exactly one update for each service code in a given
        //   router control message. This update can (and should) be empty if
        //   the service provider is down. In other words, each service code
        //   in a given router control message can be mapped to exactly one
        //   information update on the stream.
        // - When in-bound, there is no real need to have RouteMessage entries
        //   for non-subscribable services, however, it might be good to
        //   maintain which services are up, but this is not of high
        //   importance.
        ///
        public class RouteStatus
        {

            /// <summary>
            /// Wire values for an entry's status field; they are written and read as plain ints and
            /// never checked against these constants.
            /// </summary>
            public const int DOWN = 0;
            public const int UP = 1;

        }

        ///
        /// [class_summary]
        /// Implementation of intrusive iterator for route-messages.
        /// [description]
        /// This class provides iteration over entries in a route control
        /// update.
        ///
        public class RouteMessageIterator
        {
            /// <summary>
            /// The stream is shared with the caller; the iterator reads forward from its current
            /// position and never rewinds.
            /// </summary>
            private ByteBufferInputStream d_bbis;
            private RouteMessageHeader d_header;
            private RouteMessageEntry d_currEntry;
            private int d_currCount;

            ///
            /// [create_constructor_summary]
            /// Create a new [route_msg_iter] providing access to entries in
            /// the specified [route_update].
            /// [create_constructor_description]
            /// Create a new 'RouteMessageIterator' bound to the specified
            /// 'routeUpdate'.
            /// [end_description]
            ///
            public RouteMessageIterator(ByteBufferInputStream bbis)
            {
                d_header = new RouteMessageHeader();
                d_currEntry = new RouteMessageEntry();
                d_bbis = bbis;
                d_currCount = 0;
                // The header must be read before any entry because entries follow it directly on
                // the stream; numRoutes from it bounds next().
                d_header.streamIn(d_bbis);
            }

            ///
            /// [move_next_summary]
            /// Move to next ['RouteEntry'] if available,
            /// [move_next_description]
            /// Move to next [rote_entry] in the associated route update
            /// message if there is one and returns 'true'. When the last
            /// [route_entry] is already reached, the operation will return
            /// 'false'.
            /// [end_description]
            ///
            public virtual bool next()
            {
                // Stops at the count taken from the header, not at the end of the stream, so
                // trailing bytes after the last entry are never read.
                if (d_currCount >= d_header.numRoutes())
                {
                    return false;
                }
                // The count is advanced before reading, so a failed read still uses up one slot; a
                // later call can only read past the failed entry.
                d_currCount++;
                try
                {
                    // Reset first so that, if streamIn throws partway, fields not yet read keep
                    // defaults instead of the previous entry's values.
                    d_currEntry.Reset();
                    d_currEntry.streamIn(d_bbis);
                    return true;
                }
                catch (IOException)
                {
                    // A truncated entry ends iteration the same way as reaching the count, so
                    // callers cannot tell the two apart.
                    return false;
                }
            }

            ///
            /// [service_code_summary]
            /// Return service code for the current entry
            /// [service_code_description]
            /// Return the service code corresponding to the remote service
            /// within the current route-update received. The return value is
            /// javaly related to [subscriptions] and remote services to which
            /// messages will be routed by the local router instance.
            /// [end_description]
            ///
            public virtual uint serviceCode()
            {
                return d_currEntry.serviceCode();
            }

            ///
            /// [route_status_summary]
            /// Return status for the current entry
            /// [route_status_description]
            /// Return the status of the remote service instance in question
            /// as reported by remote providers. A route will be published for
            /// each service associated with each remote service endpoint and
            /// the individual routes (entries) will be marked with either
            /// [up] or [down] status.
            /// [end_desc]
            ///
            public virtual int routeStatus()
            {
                return d_currEntry.routeStatus();
            }

            ///
            /// [route_address_summary]
            /// Return IP-address for the current entry
            /// [route_address_description]
            /// Return the IP-address from which the specific routing update is
            /// received. The routing update contains the service-code of a remote
            /// service, the status (up/down) and an end-point (IP-address, port)
            /// so that the local router can forward messages to the appropriate
            /// service. This method returns the IP-address for current routing entry.
            /// [end_desc]
            ///
            public virtual int routeAddress()
            {
                return d_currEntry.routeAddress();
            }

            ///
            /// [route_port_summary]
            /// Return port-number for the current entry
            /// [route_port_description]
            /// Return the port-number which is contained within the routing
            /// update identifying the local router endpoint to which a matching
            /// service request could be forwarded. This method returns the port
            /// number for the current routing entry.
            /// [end_desc]
            ///
            public virtual int routePort()
            {
                return d_currEntry.routePort();
            }

            ///
            /// [num_routes_summary]
            /// Return number of entries in this update-message
            /// [num_routes_description]
            /// Return a total number of entries in the specified route update
            /// associated with this iterator.
            /// [end_desc]
            ///
            public virtual int numRoutes()
            {
                return d_header.numRoutes();
            }

        } // RouteMessageIterator

        ///
        /// [class_summary]
        /// Implements a route-entry, e.g. minimum required information about
        /// remote service instances running on a specific IP-address and port
        /// combination.
        /// [description]
        /// For all remote endpoints known to router, there will be a unique
        /// route for each remote service endpoint and service code pair.
        /// Entries are published within routing updates when they are
        /// constructed and distributed at startup time to enable the local
        /// router to communicate with the appropriate remote service
        /// endpoints and to distribute service status updates to the providers when necessary.
        ///
        public class RouteMessageEntry
        {
            /// <summary>
            /// Each entry is four 4-byte ints on the wire: 16 bytes, in the field order below.
            /// </summary>
            private uint d_serviceCode;
            private int d_routeStatus;
            private int d_routeAddress;
            private int d_routePort;

            ///
            /// [create_constructor_summary]
            /// Create a new uninitialized 'RouteMessageEntry' object.
            /// [create_constructor_description]
            /// Create a new uninitialized 'RouteMessageEntry' object. The
            /// 'RouteMessageEntry' object is undefined unless explicitly
            /// initialized with data.
            /// [end_description]
            ///
            public RouteMessageEntry() { Reset(); }


            ///
            /// [INTERNAL ONLY]
            /// Update this message to be of the specified [value]
            ///
            public virtual void updateRouteMessageEntry(uint serviceCode, int routeStatus, int routeAddress, int routePort)
            {
                d_serviceCode = serviceCode;
                d_routeStatus = routeStatus;
                d_routeAddress = routeAddress;
                d_routePort = routePort;
            }

            ///
            /// [INTERNAL ONLY]
            /// Streams data in from the underlying [BbIn] stream populating
            /// [this]. Need to ensure that
            /// 1. the count doesnt exceed the no. of entries in the message
            /// 2. Streamin of [RouteMessageHeader] has been invoked.
            ///
            public virtual void streamIn(ByteBufferInputStream bbis)
            {
                // The service code is read as a signed int and reinterpreted, so codes above
                // int.MaxValue round-trip through negative wire values.
                d_serviceCode = (uint)bbis.ReadInt();
                d_routeStatus = bbis.ReadInt();
                d_routeAddress = bbis.ReadInt();
                d_routePort = bbis.ReadInt();
            }

            ///
            /// [INTERNAL ONLY]
            /// Streams data out to the underlying [BbOut] stream from
            /// [this].
            ///
            public virtual void streamOut(ByteBufferOutputStream bbos)
            {
                // The field order here must match streamIn exactly, because entries carry no tags
                // or lengths.
                bbos.WriteInt((int)d_serviceCode);
                bbos.WriteInt(d_routeStatus);
                bbos.WriteInt(d_routeAddress);
                bbos.WriteInt(d_routePort);
            }

            ///
            /// [INTERNAL ONLY]
            /// Reset [this].
            ///
            public void Reset()
            {
                d_serviceCode = 0;
                d_routeStatus = 0;
                // Address and port reset to the loopback defaults rather than zero, matching what
                // addEntry writes.
                d_routeAddress = localHost;
                d_routePort = localPort;
            }

            ///
            /// [return_value_summary] Return the service-code for [this]
            /// [return_value_description] Return the service-code of the
            /// remote service target associated with [this].
            /// [end_description]
            ///
            public virtual uint serviceCode()
            {
                return d_serviceCode;
            }

            ///
            /// [return_value_summary] Returns the status of the remote host
            /// [return_value_description] Returns the status - [Up (1)] /
            /// [Down (0)] of the remote host as indicated by [this].
            /// [end_description]
            ///
            public virtual int routeStatus()
            {
                return d_routeStatus;
            }

            ///
            /// [return_value_summary] Returns the IP address of a remote
            /// service to be contacted
            /// [return_value_description] Returns the IP-address of a remote
            /// service to which messages could be routed via the local
            /// router, if indicated so by [this].
            /// [end_description]
            ///
            public virtual int routeAddress()
            {
                return d_routeAddress;
            }

            ///
            /// [return_value_summary] Returns the port number of a remote
            /// service to be contacted
            /// [return_value_description] Returns the port of a remote
            /// service to which messages could be routed over an interface
            /// exposed by the local router, if indicated so by [this].
            /// [end_description]
            ///
            public virtual int routePort()
            {
                return d_routePort;
            }
        }

        ///
        /// [class_summary]
        /// Contains information about the routing update message such as
        /// source IP and port from which this message is being issued, total
        /// number of entries within the update-message.
        /// [description]
        /// This class encapsulates a fixed size structured header
        /// information associated with every routing update message issued
        /// by a router or a service provider/service offering endpoint
        /// (BService).
        ///
        public sealed class RouteMessageHeader
        {
            /// <summary>
            /// Header is three 4-byte ints: 12 bytes, always ahead of the entries.
            /// </summary>
            private int d_sourceIp;
            private int d_sourcePort;
            private int d_numRoutes;

            ///
            /// [create_constructor_summary]
            /// Create a new uninitialized 'RouteMessageHeader' object.
            /// [create_constructor_description]
            /// Create a new uninitialized 'RouteMessageHeader' object. The
            /// 'RouteMessageHeader' object is undefined unless explicitly
            /// initialized with data.
            /// [end_description]
            ///
            public RouteMessageHeader() { Reset(); }


            /// <summary>
            /// [INTERNAL ONLY]
            /// Updates the number of entries in this header.
            /// </summary>
            public void addRouteMessageHeader() { d_numRoutes++; }

            /// <summary>
            /// [INTERNAL ONLY]
            /// Update this message to be of the specified [value];
            /// update source ip, source port and number of entries.
            /// </summary>
            public void updateRouteMessageHeader(int sourceIp, int sourcePort, int numRoutes)
            {
                d_sourceIp = sourceIp;
                d_sourcePort = sourcePort;
                d_numRoutes = numRoutes;
            }

            /// <summary>
            /// [INTERNAL ONLY]
            /// Streams data in from the underlying [BbIn] stream populating [this].
            /// </summary>
            public void streamIn(ByteBufferInputStream bbis)
            {
                d_sourceIp = bbis.ReadInt();
                d_sourcePort = bbis.ReadInt();
                d_numRoutes = bbis.ReadInt();
            }

            /// <summary>
            /// [INTERNAL ONLY]
            /// Streams data out to the underlying [BbOut] stream from [this].
            /// </summary>
            public void streamOut(ByteBufferOutputStream bbos)
            {
                bbos.WriteInt(d_sourceIp);
                bbos.WriteInt(d_sourcePort);
                bbos.WriteInt(d_numRoutes);
            }

            ///
            /// [INTERNAL ONLY]
            /// Reset [this].
            ///
            public void Reset()
            {
                d_sourceIp = localHost;
                d_sourcePort = localPort;
                d_numRoutes = 0;
            }

            ///
            /// [return_value_summary] Return the source ip
            /// [return_value_desc] Returns the source ip address from which the
            /// message was issued, as identified in this message-header.
            /// [end_description]
            ///
            public int sourceIp() { return d_sourceIp; }

            ///
            /// [return_value_summary] Return the source port
            /// [return_value_desc] Return the source port from which the
            /// message was issued and contained in this message-header.
            /// [end_description]
            ///
            public int sourcePort() { return d_sourcePort; }

            ///
            /// [return_value_summary] Return the number of route messages in the
            /// current route update [return_value_aspect header]
            /// [return_value_description] Return the total number of routes
            /// (route-entries = number of services times remote endpoints known to
            /// remote router. The value returned is in the context of the routing
            /// update containing this object.
            /// [end_description]
            ///
            public int numRoutes() { return d_numRoutes; }
        }

        ///
        /// [class_summary]
        /// High-Performance Formatter with which to write application service
        /// route updates to a 'ByteBufferOutputStream'.
        /// [description]
        /// This class is designed to serialize application service route
        /// updates to a 'ByteBufferOutputStream', allowing individual
        /// route entries to be serialized.
        ///
        public class RouteMessageFormatter
        {
            private RouteMessageHeader d_routeMessageHeader; // fixed size
            private RouteMessageEntry d_routeMessageEntry; // fixed size
            private ByteBufferOutputStream d_bbos;

            ///
            /// [create_constructor_summary]
            /// Create a new [route_msg_formatter] to write data into the
            /// specified [stream].
            /// [create_constructor_description]
            /// Create a new 'RouteMessageFormatter' to populate at most the
            /// specified 'val.maxValues()' byte buffer containing data from
            /// into the specified 'stream'.
            /// [end_description]
            ///
            public RouteMessageFormatter()
            {
                d_bbos = new ByteBufferOutputStream();
                d_routeMessageHeader = new RouteMessageHeader();
                d_routeMessageEntry = new RouteMessageEntry();

            }


            ///
            /// [add_byte_summary]
            /// Associate a new service-entry [code] and federation [status]
            /// with the current route-update.
            /// [add_byte_description]
            /// Associate with this '[route_msg_formatter]' the specified
            /// 'code' an integer for identifying the the service endpoint
            /// and the specified 'status[0=DOWN, 1=UP]' indicating the state
            /// of the remote service instance identified via.
            /// [end_description]
            ///
            public virtual void addEntry(uint serviceCode, int status)
            {
                // The header count is bumped for each entry so numRoutes in data() always equals
                // the number of entries buffered.
                d_routeMessageHeader.addRouteMessageHeader();
                // The single entry object is reused and overwritten on each call; its bytes are in
                // d_bbos once streamOut returns.
                d_routeMessageEntry.updateRouteMessageEntry(serviceCode, status, localHost, localPort);
                d_routeMessageEntry.streamOut(this.d_bbos);

            }


            ///
            /// [clear_summary] Clear the route update.
            /// [clear_description] Clear the current route update and initialize
            /// to empty.
            /// [end_description]
            ///
            public virtual void clear()
            {
                // Both the count and the buffered entries are cleared together; clearing only one
                // would make the header disagree with the body.
                d_routeMessageHeader.Reset();
                d_bbos.Clear();
            }

            ///
            /// [return_value_summary] Data formatted as per the message routing
            /// protocol
            /// [return_value_desc] Returns a reference to the immutable data
            /// formatted as per the formatting rules standardized for messaging
            /// request and responses.
            /// [end_description]
            ///
            public virtual ByteBufferOutputStream data()
            {
                // The header is written only here, after all entries, because its route count is
                // not known until then; each call builds a fresh stream.
                ByteBufferOutputStream tmp = new ByteBufferOutputStream();
                d_routeMessageHeader.streamOut(tmp);
                tmp.WriteBytes(d_bbos);
                return tmp;
            }
        }
    }
}
