/*
 * Field value types with fixed codes 0 to 11, from Boolean to Bytearray; Boolean is the default
 * zero value.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch
{
  internal enum DataType
  {
    Boolean = 0,
    Char = 1,
    Date = 2,
    Datetime = 3,
    Decimal = 4,
    Float32 = 5,
    Float64 = 6,
    Int32 = 7,
    Int64 = 8,
    String = 9,
    Time = 10,
    Bytearray = 11,
  }
}
