/*
 * Names a domain, its set of endpoint members and whether it is routable, with the name and member
 * set required to be non-null at construction.
 */
namespace Talrotrolp.Bravelor.Internal
{
    using Talrotrolp.Bravelor.Internal.Infrastructure.Collections;

    internal class Domain
    {
        public Domain(string name, IReadOnlySetList<DomainEndpoint> members, bool routable)
        {
            Name = name ?? throw new System.ArgumentNullException("name");
            Members = members ?? throw new System.ArgumentNullException("members");

            Routable = routable;
        }

        public string Name { get; }
        public IReadOnlySetList<DomainEndpoint> Members { get; }
        public bool Routable { get; }
    }
}
