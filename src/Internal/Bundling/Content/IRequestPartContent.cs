/*
 * Request content made of a string Value plus a read-only list of connectivity strings.
 */
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Bundling.Content
{
    internal interface IRequestPartContent
    {
        IReadOnlyList<string> Connectivity { get; }

        string Value { get; }
    }
}
