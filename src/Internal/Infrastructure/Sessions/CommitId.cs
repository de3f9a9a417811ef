/*
 * Holds one string constant, Id, which is built by joining two literals at compile time.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
    internal sealed class CommitId
    {
        public const string Id = "81a649a6" + "*";
    }
}
