/*
 * Two-state compression flag in which Compressed is the zero default value.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Sessions
{
  internal enum CompressionStatus
  {
    Compressed,
    Uncompressed
  }
}
