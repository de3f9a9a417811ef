/*
 * A value that may be absent, flagged by HasValue; covariant in T.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    internal interface IOptional<out T>
    {
        bool HasValue { get; }

        T Value { get; }
    }
}
