using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// Runs an action at most once for each key. The actions run one at a time, under this
    /// instance's lock, so they may fill a shared unsynchronised cache.
    /// </summary>
    internal class Once<TKey>
    {
        private readonly Dictionary<TKey, Task> done = new Dictionary<TKey, Task>();

        /// <summary>
        /// Runs <paramref name="action"/> for <paramref name="key"/> unless it has run before, and
        /// returns the task of that one run: complete, or faulted with what the action threw.
        /// </summary>
        public Task EnsureComplete(TKey key, Action<TKey> action)
        {
            lock (this.done)
            {
                if (!this.done.TryGetValue(key, out Task task))
                {
                    try
                    {
                        action(key);
                        task = Task.CompletedTask;
                    }
                    catch (Exception e)
                    {
                        task = Task.FromException(e);
                    }

                    this.done.Add(key, task);
                }

                return task;
            }
        }
    }
}
