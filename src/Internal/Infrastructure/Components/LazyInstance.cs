using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// One instance of T, made with its default constructor on first use, thread safe.
    /// </summary>
    internal sealed class LazyInstance<T> where T : new()
    {
        private readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static explicit operator T(LazyInstance<T> lazyInstance)
        {
            return lazyInstance.instance.Value;
        }
    }
}
