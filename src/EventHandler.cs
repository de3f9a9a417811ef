/*
 * Callback type registered with ISession.SetEventHandler, receiving an Event and a Session.
 */
namespace Talrotrolp.Bravelor
{
    public delegate void EventHandler(Event eventObject,Session session);
}
