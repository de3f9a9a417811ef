/*
 * Wraps an enumerator so callers need no null check. With null, MoveNext returns false, Current
 * gives default(T), and Reset and Dispose do nothing; otherwise every call is forwarded.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    /// <summary>
    /// Hands on the items of another enumerator. A missing enumerator enumerates as empty.
    /// </summary>
    internal class PassThroughEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator<T> enumerator;

        public PassThroughEnumerator(IEnumerator<T> enumerator)
        {
            this.enumerator = enumerator;
        }

        public T Current => this.enumerator == null ? default(T) : this.enumerator.Current;

        object IEnumerator.Current => Current;

        /// <summary>
        /// The ?? turns a null enumerator's missing result into false, so any foreach ends at once.
        /// </summary>
        public bool MoveNext() => this.enumerator?.MoveNext() ?? false;

        public void Reset() => this.enumerator?.Reset();

        public void Dispose() => this.enumerator?.Dispose();
    }
}
