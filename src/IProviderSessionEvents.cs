/*
 * Callback type registered through IProviderSession.SetEventHandler, receiving an Event and a
 * ProviderSession.
 */
namespace Talrotrolp.Bravelor
{
    public delegate void ProviderEventHandler(Event eventObject, ProviderSession session);
}
