/*
 * FAILURE/SUCCESS result; FAILURE is zero, so a default value means failure.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal enum Status
  {
    FAILURE,
    SUCCESS
  }
}
