/*
 * Builds SetWrapper instances around either a new empty HashSet or a given set.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Collections
{
    internal static class Wrapper
    {
        public static SetWrapper<T> Set<T>() => new SetWrapper<T>(new HashSet<T>());

        public static SetWrapper<T> Set<T>(ISet<T> set) => new SetWrapper<T>(set);
    }
}
