/*
 * Single onCompletion notification with no arguments and no result.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface CompletionCallback
  {
    void onCompletion();
  }
}
