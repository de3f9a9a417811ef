using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// The dispose pattern: Dispose() calls Dispose(true), the finalizer Dispose(false).
    /// Subclasses override Dispose(bool) and call the base last.
    /// </summary>
    internal abstract class DisposableBase : IDisposable
    {
        private volatile bool isDisposed;

        ~DisposableBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            this.isDisposed = true;
        }

        /// <summary>
        /// Throws ObjectDisposedException once the object has been disposed.
        /// </summary>
        protected void DisposeGuard()
        {
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
