using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// A completion source for a task without a result, over TaskCompletionSource&lt;object&gt;.
    /// The state given to the constructor is the task's AsyncState.
    /// </summary>
    internal class TaskCompletionSource
    {
        private readonly TaskCompletionSource<object> source;

        public TaskCompletionSource()
        {
            this.source = new TaskCompletionSource<object>();
        }

        public TaskCompletionSource(object state)
        {
            this.source = new TaskCompletionSource<object>(state);
        }

        public Task Task => this.source.Task;

        public bool TrySetComplete() => this.source.TrySetResult(null);

        public bool TrySetCanceled() => this.source.TrySetCanceled();

        public bool TrySetException(IEnumerable<Exception> exceptions) => this.source.TrySetException(exceptions);
    }
}
