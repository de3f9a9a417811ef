using System;
using System.Net;
using System.Net.Sockets;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces
{
    // CbChannelConnector : A utility class interface used by the Connection Manager
    //                      to create callback channels to Talrotro services. This
    //                      class encapsulates the way in which connections are made.
    //                      Implementations of this class will provide for the specifics
    //                      of the underlying connection.
    internal abstract class CbChannelConnector
    {
        // Status is used to indicate to user code the status of the connect operation.
        //
        // @see handleConnectStatus()
        public class Status
        {
            // private constructor prevents construction other than
            // declared instances.
            private Status(String name)
            {
                // Instances exist only as the three fields below. With no Equals override, they
                // are compared by reference.
                d_name = name;
            }

            // Overload toString() method for pretty-printing.
            public override string ToString()
            {
                // The name is only for display; compare values against the static fields, not
                // against strings.
                return d_name;
            }
            private string d_name;

            // Status values.
            public static readonly Status SUCCESS = new Status("SUCCESS");
            /// <summary>
            /// Callbacks receive one of these three instances, and FAILURE and TIMEOUT are distinct
            /// outcomes.
            /// </summary>
            public static readonly Status FAILURE = new Status("FAILURE");
            public static readonly Status TIMEOUT = new Status("TIMEOUT");
        }

        // ConnectStatusCallback is the interface definition of the callback
        // invoked to report the outcome of an asynchronous connect.
        //
        // @see connect()
        public interface ConnectStatusCallback
        {
            // This is the callback that will be called to report
            // the result connection status.
            //
            // @see connect()
            void handleConnectStatus(Status status, ICbStreamChannel channel);
        };

        // Connect - This method initiates an asynchronous connect
        //           process to a remote host.
        //
        // @see ConnectStatusCallback
        public abstract bool connect(EndPoint remoteAddress, int highWaterMark, ConnectStatusCallback callback, long timeoutMills);
    }
}
