/*
 * Lifecycle states with explicit codes; Active is 0 and so the default, and PendingDeprecation is
 * 3 though listed last.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
  internal enum Status
  {
    Active = 0,
    Deprecated = 1,
    Inactive = 2,
    PendingDeprecation = 3,
  }
}
