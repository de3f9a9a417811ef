/*
 * Holds an option's type, word count and data bytes without interpreting them, so typed option
 * classes can rebuild themselves from its type(), optionDataNumWords() and data(). streamIn reads
 * the base header and then exactly that many words of data; streamOut writes the header and the
 * stored bytes. Two raw options are equal when both the base comparison and the data contents
 * match.
 */
using Talrotrolp.Bravelor.Internal.Compatibility.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class RawOption : MessageOption
    {
        private byte[] d_data;

        public RawOption()
        {
            d_data = null;
        }

        public RawOption(int type, byte[] data, int numDataWords)
            : base(type, numDataWords)
        {
            d_data = data;
        }

        public byte[] data()
        {
            return d_data;
        }

        public override void streamIn(ByteBufferInputStream bbis)
        {
            base.streamIn(bbis);
            // For a declared length of 3 words, a 12-byte array is allocated and filled from the
            // stream.
            d_data = new byte[optionDataNumWords()*4];
            bbis.Read(d_data);
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteBytes(d_data);
        }

        public override bool Equals(object obj)
        {
            var that = obj as RawOption;
            if (that == null)
            {
                return false;
            }

            return base.Equals(obj) && EnumerableUtil.Compare(d_data, that.d_data);
        }

        public override int GetHashCode()
        {
            // Uses only the data, which stays consistent with Equals because equal objects have
            // equal data contents.
            return d_data != null ? EnumerableUtil.GetHashCode(d_data) : 0;
        }

        public static bool operator ==(RawOption a, RawOption b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((object) a == null || (object) b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(RawOption a, RawOption b)
        {
            return !(a == b);
        }
    }
}
