/*
 * Builds a session implementation from session options, a session event handler and an event
 * dispatcher.
 */
using Talrotrolp.Bravelor.Internal.SessionImplementation;

namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface ISessionFactory
  {
    ISessionImpl Create(SessionOptionsImpl sessionOptions,
                        ISessionEventHandler handler,
                        EventDispatcherImpl dispatcher);
  }
}
