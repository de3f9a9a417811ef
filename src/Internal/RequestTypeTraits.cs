/*
 * Supplies the per-entry byte overhead and the maximum entry count for each request type that
 * RequestSplitter batches. Types are matched by exact equality, so a subclass or any unlisted type
 * throws ArgumentException from both methods.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement;

namespace Talrotrolp.Bravelor.Internal
{
    internal class RequestTypeTraits
    {
        /// <summary>
        /// Entry cap applied to UnsubscriptionRequest and Close batches.
        /// </summary>
        public const int MaximumHandlesPerMessage = 100000;

        [SuppressMessage("ReSharper", "Equals")]
        public static int PerEntryOverhead<T>() where T : IEncodableSequence
        {
            Type type = typeof(T);

            if (type == typeof(SubscriptionRequest))
            {
                return 6;
            }

            if (type == typeof(ResubscriptionRequest))
            {
                return 20;
            }

            if (type == typeof(UnsubscriptionRequest))
            {
                return 2;
            }

            if (type == typeof(ResolveAndRouteRequest))
            {
                return 16;
            }

            if (type == typeof(RouteRequest))
            {
                return 16;
            }

            if (type == typeof(OpenRequest))
            {
                return 24;
            }

            if (type == typeof(Close))
            {
                return 2;
            }

            throw new ArgumentException($"Unsupported Request type: {type}");
        }

        [SuppressMessage("ReSharper", "Equals")]
        public static int EntryLimit<T>() where T : IEncodableSequence
        {
            Type type = typeof(T);

            if (type == typeof(SubscriptionRequest) ||
                type == typeof(ResubscriptionRequest) ||
                type == typeof(ResolveAndRouteRequest) ||
                type == typeof(RouteRequest) ||
                type == typeof(OpenRequest))
            {
                return int.MaxValue;
            }

            if (type == typeof(UnsubscriptionRequest) || type == typeof(Close))
            {
                return MaximumHandlesPerMessage;
            }

            throw new ArgumentException($"Unsupported Request type: {type}");
        }
    }
}
