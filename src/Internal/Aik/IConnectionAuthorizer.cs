/*
 * Authorizes a connection, cancels that attempt, or deauthorizes it.
 */
namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal interface IConnectionAuthorizer
    {
        void Authorize();

        void Cancel();

        void Deauthorize();
    }
}
