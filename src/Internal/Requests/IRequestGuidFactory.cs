/*
 * Declares a single factory method that supplies a RequestGuid for each new request.
 */
using System.Diagnostics.CodeAnalysis;

namespace Talrotrolp.Bravelor.Internal.Requests
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IRequestGuidFactory
    {
        RequestGuid NewRequestGuid();
    }
}
