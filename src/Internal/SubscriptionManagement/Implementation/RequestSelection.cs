/*
 * Two choices: route a request directly, or resolve it first and then route it.
 */
namespace Talrotrolp.Bravelor.Internal.SubscriptionManagement.Implementation
{
    internal enum RequestSelection
    {
        Route,
        ResolveAndRoute
    }
}
