/*
 * Compression kinds stored in one byte: none, zlib or LZW.
 */
namespace Talrotrolp.Bravelor.impl.infr.msg
{
    public enum Compression : byte { NONE = 0, ZLIB = 1, LZW = 2 }
}
