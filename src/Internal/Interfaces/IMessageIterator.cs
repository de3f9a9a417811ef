/*
 * Iterator over MessageImpl values with a validity check, an advance step and the current value.
 */
namespace Talrotrolp.Bravelor.Internal.Interfaces
{
  internal interface IMessageIterator
  {
    bool IsValid { get; }
    bool Next();
    MessageImpl Value();
  }
}
