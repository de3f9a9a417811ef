/*
 * Keeps a two-way mapping between point-of-presence ids and connection contexts in two
 * dictionaries. Both are updated together under one lock, so a lookup in either direction sees
 * both halves of a change or neither.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
    internal class PointOfPresenceIdMap
    {
        private readonly Dictionary<PointOfPresenceId, ConnectionContext> d_popCtxMap;
        private readonly Dictionary<ConnectionContext, PointOfPresenceId> d_ctxPopMap;
        private readonly object d_lock = new object();


        public PointOfPresenceIdMap()
        {
            d_popCtxMap = new Dictionary<PointOfPresenceId, ConnectionContext>();
            d_ctxPopMap = new Dictionary<ConnectionContext, PointOfPresenceId>();
        }


        /// <summary>
        /// Indexer assignment replaces an existing value, but the entry keyed by the replaced value
        /// stays in the other dictionary, so the two maps can then differ in size.
        /// </summary>
        public void Add(PointOfPresenceId pointOfPresence, ConnectionContext ctx)
        {
            lock (d_lock)
            {
                d_popCtxMap[pointOfPresence] = ctx;
                d_ctxPopMap[ctx] = pointOfPresence;
            }
        }

        /// <summary>
        /// Each key is removed independently, and a missing key is ignored.
        /// </summary>
        public void Remove(PointOfPresenceId pointOfPresence, ConnectionContext ctx)
        {
            lock (d_lock)
            {
                d_popCtxMap.Remove(pointOfPresence);
                d_ctxPopMap.Remove(ctx);
            }
        }

        /// <summary>
        /// Returns the type's default value when the id is not mapped.
        /// </summary>
        public ConnectionContext getConnection(PointOfPresenceId pointOfPresence)
        {
            lock (d_lock)
            {
                d_popCtxMap.TryGetValue(pointOfPresence, out var ctx);
                return ctx;
            }
        }

        /// <summary>
        /// Returns null when ctx is not mapped.
        /// </summary>
        public PointOfPresenceId getPointOfPresenceId(ConnectionContext ctx)
        {
            lock (d_lock)
            {
                d_ctxPopMap.TryGetValue(ctx, out var popId);
                return popId;
            }
        }

        /// <summary>
        /// Counts only the id-to-context dictionary.
        /// </summary>
        public int Count
        {
            get
            {
                lock (d_lock)
                {
                    return d_popCtxMap.Count;
                }
            }
        }

        public void Clear()
        {
            lock (d_lock)
            {
                d_popCtxMap.Clear();
                d_ctxPopMap.Clear();
            }
        }
    }
}
