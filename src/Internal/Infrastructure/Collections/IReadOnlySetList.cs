using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    /// <summary>
    /// Read-only view of a collection that is both a set and a list: items are unique and keep
    /// their order.
    /// </summary>
    internal interface IReadOnlySetList<T> : IReadOnlyList<T>, IReadOnlySet<T>
    {
    }
}
