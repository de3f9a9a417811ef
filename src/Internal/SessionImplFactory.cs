using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.SessionImplementation;

namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Creates SessionImpl instances.
    /// </summary>
    internal class SessionImplFactory : ISessionFactory
    {
        /// <inheritdoc/>
        public ISessionImpl Create(SessionOptionsImpl sessionOptions,
            ISessionEventHandler handler, EventDispatcherImpl dispatcher)
        {
            // Each call builds a new session from the given options, handler and dispatcher; no
            // instance is cached or shared between calls. The null collaborators are replaced
            // with their defaults by the SessionImpl constructor.
            return new SessionImpl(sessionOptions, handler, dispatcher, null, null, null, null, null,
                                   null, null, null, null, null, null, null, null, null);
        }
    }
}
