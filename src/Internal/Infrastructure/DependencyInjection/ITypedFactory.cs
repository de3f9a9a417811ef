namespace Talrotrolp.Bravelor.Internal.Infrastructure.DependencyInjection
{
    /// <summary>
    /// Represents a typed factory base interface.
    /// </summary>
    /// <typeparam name="T">The type to instantiate or reference from a pool.</typeparam>
    internal interface ITypedFactory<T>
    {
        /// <summary>
        /// Default resolve method.
        /// </summary>
        /// <returns>An instance of type T.</returns>
        T Resolve();

        /// <summary>
        /// Releases an instance back to the pool if the factory supports that.
        /// </summary>
        /// <param name="instance">The instance to release.</param>
        void Release(T instance);
    }
}
