/*
 * Declares a single handler method that takes each session Event passed to ProcessEvent.
 */
using System.Diagnostics.CodeAnalysis;

namespace Talrotrolp.Bravelor.Internal.SessionImplementation
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface ISessionEventHandler
    {
        void ProcessEvent(Event eventObj);
    }
}
