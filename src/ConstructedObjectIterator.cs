/*
 * Walks the contents of one BER constructed value: Begin checks the form and reads the length, the
 * caller decodes members while ShouldContinue returns true, and End credits the consumed bytes to
 * the parent's counter and checks the total. A length of -1 marks indefinite form, where the
 * contents end at a zero byte and end-of-content octets follow. Begin must run first, because
 * objectLength starts at 0 and ShouldContinue would otherwise stop at once.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
namespace Talrotrolp.Bravelor {namespace Internal {namespace Infrastructure {namespace Codec {namespace Encodable {
    
	internal class ConstructedObjectIterator
	{
		public ConstructedObjectIterator( ByteBufferInputStream bbis, BytesConsumedCounter parentBytesConsumed)
		{
			objectLength = 0;
			this.bbis = bbis;
			this.parentBytesConsumed = parentBytesConsumed;
		}

        public virtual int Begin(int tagType)
        {
            // A primitive form cannot hold members, so -1 is returned and no length octets are
            // read.
            if (tagType != BerConstants.Constructed)
            {
                return -1;
            }
            objectLength = BerUtil.GetLength(bbis, parentBytesConsumed);
            return 0;
        }

		public virtual bool ShouldContinue( int numBytesConsumed)
		{
            if(objectLength != -1)
            {
				// Definite form: with length 5, consumption 3 continues and 5 stops.
				return numBytesConsumed < objectLength;
            }

			// Indefinite form: decoding continues until the next byte is 0, the first octet of
			// end-of-content.
			return bbis.PeekByte() != 0;
		}

		public virtual void End( int numBytesConsumed)
		{
			// The parent is credited before the checks, so its count includes these contents even
			// when End then throws.
			parentBytesConsumed.BytesConsumed += numBytesConsumed;
            if(objectLength == -1)
            {
                //this constructed object has indefinite length, so a End-of-content tag follows
                BerUtil.GetEndOfContentOctets(bbis, parentBytesConsumed);
                return;
            }
            // With a definite length, consuming 7 bytes of a 5-byte value, or only 4, means the
            // members did not line up with the stated length.
            if( numBytesConsumed != objectLength)
            {
				throw new System.IO.IOException( "Constructed Object decode incomplete");
			}
		}

		readonly ByteBufferInputStream bbis;
		readonly BytesConsumedCounter  parentBytesConsumed;

		long objectLength;
	}
}}}}}
