/*
 * Defines the contract for opening a channel to a remote endpoint: connect starts the attempt, and
 * a ConnectStatusCallback receives a SUCCESS, FAILURE or TIMEOUT status together with a channel.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Talrotrolp.Bravelor.impl.infr.nio.intf {
	internal abstract class CbChannelConnector
	{
		/// <summary>
		/// The private constructor means only the three static instances exist, so statuses can be
		/// compared by reference.
		/// </summary>
		public class Status{
			private String d_name;
			private Status(String name){
				d_name = name;
			}
			public override String ToString() {
				return d_name;
			}
			public static readonly Status SUCCESS = new Status("SUCCESS");
			public static readonly Status FAILURE = new Status("FAILURE");
			public static readonly Status TIMEOUT = new Status("TIMEOUT");
		}

		public interface ConnectStatusCallback {
			void handleConnectStatus(
					Status status,
					CbChannel channel);
		}

		public abstract bool connect(
			EndPoint remoteAddress,
			int highWaterMark,
			ConnectStatusCallback callback,
			long timeoutMills);
	}
}
