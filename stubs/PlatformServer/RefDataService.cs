using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// The request/response service //stub/refdata (Services/stub.refdata.xml). A
    /// ReferenceDataRequest is decoded, and each of its securities gets a securityData entry whose
    /// values come from the request itself: its place in the request (sequenceNumber, from 1),
    /// the length of its name, a price of the sum of its characters over 10, and the number of
    /// fields asked for. The response is split into PARTIAL responses of ItemsPerResponse
    /// entries, the last one final. With a ResponseDelay the answer waits, and a CANCEL with the
    /// request's context id that arrives meanwhile drops it.
    /// </summary>
    internal class RefDataService
    {
        public const string ServiceName = "//stub/refdata";

        private readonly EncodableCodec d_codec = new EncodableCodec();
        private readonly HashSet<Tuple<ServerConnection, long>> d_pending =
            new HashSet<Tuple<ServerConnection, long>>();

        /// <summary>
        /// Entries per response message; the default sends all in one RESPONSE.
        /// </summary>
        public int ItemsPerResponse { get; set; } = int.MaxValue;

        /// <summary>
        /// Milliseconds the answer waits; 0 answers at once.
        /// </summary>
        public int ResponseDelay { get; set; }

        public static double Price(string security)
        {
            double sum = 0;
            foreach (char c in security)
            {
                sum += c;
            }
            return sum / 10.0;
        }

        public void HandleRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            ReferenceDataRequest request = d_codec.DecodeRequest<ReferenceDataRequest>(ByteBuffer.Wrap(payload));
            List<SecurityData> items = new List<SecurityData>();
            for (int i = 0; i < request.Securities.Count; ++i)
            {
                string security = request.Securities[i];
                items.Add(new SecurityData(security, i + 1, Price(security), request.Fields.Count));
            }
            if (ResponseDelay <= 0)
            {
                Send(connection, prolog, items);
                return;
            }
            Tuple<ServerConnection, long> key = Tuple.Create(connection, prolog.ContextIdAsLong());
            lock (d_pending)
            {
                d_pending.Add(key);
            }
            Task.Delay(ResponseDelay).ContinueWith(task =>
            {
                lock (d_pending)
                {
                    if (!d_pending.Remove(key))
                    {
                        return;
                    }
                }
                Send(connection, prolog, items);
            });
        }

        /// <summary>
        /// How many delayed requests a CANCEL has dropped.
        /// </summary>
        public int Cancelled { get; private set; }

        /// <summary>
        /// CANCEL (service code 0, no payload) names the request by its context id alone.
        /// </summary>
        public void HandleCancel(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            lock (d_pending)
            {
                if (d_pending.Remove(Tuple.Create(connection, prolog.ContextIdAsLong())))
                {
                    ++Cancelled;
                }
            }
        }

        private void Send(ServerConnection connection, MessageProlog request, List<SecurityData> items)
        {
            int sent = 0;
            do
            {
                ReferenceDataResponse body = new ReferenceDataResponse();
                int count = Math.Min(ItemsPerResponse, items.Count - sent);
                body.SecurityData.AddRange(items.GetRange(sent, count));
                sent += count;
                MessageProlog response = PlatformServer.CreateResponse(request);
                response.IsPartialResponse = sent < items.Count;
                connection.Send(response, PlatformServer.ToArray(d_codec.EncodeResponse(body)));
            }
            while (sent < items.Count);
        }
    }
}
