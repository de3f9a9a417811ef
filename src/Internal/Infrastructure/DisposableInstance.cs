using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure
{
    /// <summary>
    /// Exposes an instance that must not be stored (e.g. mutable struct)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <remarks>Intended to only ever be used with 'using' statement</remarks>
    internal class DisposableInstance<T> : IDisposable
    {
        public T Instance { get; }
        private readonly Action releaseAction;

        public DisposableInstance(T instance, Action releaseAction)
        {
            this.Instance = instance;
            this.releaseAction = releaseAction;
        }

        /// <summary>
        /// Each call runs releaseAction again, so the release happens once only if disposal happens
        /// once, as a using block ensures.
        /// </summary>
        public void Dispose()
        {
            releaseAction();
        }
    }
}
