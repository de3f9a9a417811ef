/*
 * Keeps a list of PointOfPresenceId values that several threads can change, guarding every read
 * and write with the one private lock object.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal
{
    internal class PointOfPresenceIdList
    {
        private readonly List<PointOfPresenceId> d_pointOfPresenceIdList;
        private readonly object d_lock;

        public PointOfPresenceIdList()
        {
            d_pointOfPresenceIdList = new List<PointOfPresenceId>();
            d_lock = new object();
        }

        public void Add(PointOfPresenceId pointOfPresenceId)
        {
            lock (d_lock) {
                d_pointOfPresenceIdList.Add(pointOfPresenceId);
            }
        }

        public void Remove(PointOfPresenceId pointOfPresenceId)
        {
            lock (d_lock) {
                // List.Remove drops only the first matching entry, while Add accepts duplicates,
                // so a value added twice needs two removes.
                d_pointOfPresenceIdList.Remove(pointOfPresenceId);
            }
        }

        public IList<PointOfPresenceId> Get()
        {
            lock (d_lock) {
                // The copy is taken under the lock, so callers can iterate it while other threads
                // add or remove entries.
                return new List<PointOfPresenceId>(d_pointOfPresenceIdList);
            }
        }

        public bool Empty()
        {
            lock (d_lock) {
                return d_pointOfPresenceIdList.Count == 0;
            }
        }

        public void Clear()
        {
            lock (d_lock) {
                d_pointOfPresenceIdList.Clear();
            }
        }
    }
}
