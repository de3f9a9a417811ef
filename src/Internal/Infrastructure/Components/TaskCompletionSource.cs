using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// The producer side of a Task that carries no result.
    /// </summary>
    internal sealed class TaskCompletionSource
    {
        private readonly System.Threading.Tasks.TaskCompletionSource d_source;

        public TaskCompletionSource()
        {
            d_source = new System.Threading.Tasks.TaskCompletionSource();
        }

        public TaskCompletionSource(object state)
        {
            d_source = new System.Threading.Tasks.TaskCompletionSource(state);
        }

        public Task Task
        {
            get { return d_source.Task; }
        }

        public bool TrySetComplete()
        {
            return d_source.TrySetResult();
        }

        public bool TrySetCanceled()
        {
            return d_source.TrySetCanceled();
        }

        public bool TrySetException(IEnumerable<Exception> exceptions)
        {
            return d_source.TrySetException(exceptions);
        }
    }
}
