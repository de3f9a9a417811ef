/*
 * Returns a log message string when invoked, so text construction can be passed as a delegate.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Utilities
{
  internal delegate string LogMessageGenerator();
}
