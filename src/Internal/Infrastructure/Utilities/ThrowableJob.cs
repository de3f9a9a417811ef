/*
 * Unit of work with one parameterless run method and no result.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
  internal interface ThrowableJob
  {
    void run();
  }
}
