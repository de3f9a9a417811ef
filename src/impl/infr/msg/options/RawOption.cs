/*
 * Message option that keeps its payload as raw bytes, sized from the option's word count when read
 * and written back unchanged. Equality needs both the base option check and an element-wise match
 * of the payload, and the operators route through Equals after reference and null checks.
 */
using System;
using Talrotrolp.Bravelor.impl.compat.util;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    #region Class Definition

    // class RawOption
    internal class RawOption : MessageOption
    {
        #region Private Data

        private byte[] d_data;

        #endregion

        #region Public Functions

        public RawOption()
        {
            // The parameterless form starts with no payload until streamIn fills it.
            d_data = null;
        }

        public RawOption(int type, byte[] data, int numDataWords) : base(type, numDataWords)
        {
            d_data = data;
        }

        public byte[] data()
        {
            return d_data;
        }

        public override void streamIn(Talrotrolp.Bravelor.impl.infr.io.ByteBufferInputStream bbis)
        {
            base.streamIn(bbis);
            // Payload length is the word count times four; for 3 words, 12 bytes are read.
            d_data = new byte[optionDataNumWords() * 4];
            bbis.read(d_data);
        }

        public override void streamOut(Talrotrolp.Bravelor.impl.infr.io.ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.writeBytes(d_data);
        }

        public override bool Equals(object obj)
        {
            RawOption other = obj as RawOption;
            if (other == null)
                return false;

            // Both the base option equality and the payload contents have to match.
            return base.Equals(obj) &&
                    EnumerableUtil.Compare(d_data, other.d_data);
        }

        public override int GetHashCode()
        {
            // A null payload hashes to 0; otherwise the hash comes from the byte contents, so
            // equal payloads hash alike.
            if (d_data == null)
                return 0;
            
            return EnumerableUtil.GetHashCode(d_data);
        }

        public static bool operator ==(RawOption a, RawOption b)
        {
            // The same reference, including two nulls, is equal; exactly one null is not; anything
            // else falls through to Equals.
            if (Object.ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(RawOption a, RawOption b)
        {
            return !(a == b);
        }

        #endregion
    }

    #endregion
}
