/*
 * Writes a value to and reads it from byte buffer streams; both directions must keep the same
 * field order.
 */
namespace Talrotrolp.Bravelor.impl.infr.io
{
  interface ByteBufferStreamable
  {
    void streamOut(ByteBufferOutputStream bbos);

    void streamIn(ByteBufferInputStream bbis);
  }
}
