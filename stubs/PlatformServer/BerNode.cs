using System;
using System.Collections.Generic;
using System.Text;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// A BER value read as a plain tree of tag numbers, for requests whose message classes decode
    /// optional members only into objects a sender has made (the library only encodes those): a
    /// constructed node has children, a primitive node has its bytes. Definite and indefinite
    /// lengths are read.
    /// </summary>
    internal sealed class BerNode
    {
        public int Tag { get; private set; }

        public byte[] Value { get; private set; }

        public List<BerNode> Children { get; } = new List<BerNode>();

        public static BerNode Read(byte[] data)
        {
            int position = 0;
            return Read(data, ref position);
        }

        /// <summary>
        /// The child with this context tag number, or null.
        /// </summary>
        public BerNode this[int tag]
        {
            get { return Children.Find(child => child.Tag == tag); }
        }

        public string Text
        {
            get { return Value != null ? Encoding.UTF8.GetString(Value) : null; }
        }

        private static BerNode Read(byte[] data, ref int position)
        {
            BerNode node = new BerNode();
            byte first = data[position++];
            bool constructed = (first & 0x20) != 0;
            int tag = first & 0x1f;
            if (tag == 0x1f)
            {
                tag = 0;
                byte b;
                do
                {
                    b = data[position++];
                    tag = (tag << 7) | (b & 0x7f);
                }
                while ((b & 0x80) != 0);
            }
            node.Tag = tag;
            int length = data[position++];
            bool indefinite = length == 0x80;
            if (length > 0x80)
            {
                int count = length & 0x7f;
                length = 0;
                for (int i = 0; i < count; ++i)
                {
                    length = (length << 8) | data[position++];
                }
            }
            if (!constructed)
            {
                node.Value = new byte[length];
                Array.Copy(data, position, node.Value, 0, length);
                position += length;
                return node;
            }
            int end = indefinite ? int.MaxValue : position + length;
            while (position < end)
            {
                if (indefinite && data[position] == 0 && data[position + 1] == 0)
                {
                    position += 2;
                    break;
                }
                node.Children.Add(Read(data, ref position));
            }
            return node;
        }
    }
}
