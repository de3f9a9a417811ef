/*
 * A string-keyed dictionary of Constraint values that also supports indexing, ContainsKey and
 * TryGetValue by Name.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor
{
    public interface ConstraintsList : IDictionary<string, Constraint>
    {
        Constraint this[Name name] { get; }
        bool ContainsKey(Name key);
        bool TryGetValue(Name key, out Constraint constraint);
    }
}
