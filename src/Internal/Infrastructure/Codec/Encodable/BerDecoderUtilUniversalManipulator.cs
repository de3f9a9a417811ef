/*
 * Decodes one universal-class BER element into a value whose runtime type matches a sample object.
 * manipulate checks that the peeked tag class is 0, takes the tag type, and reads the identifier
 * octets through the counter. It compares the tag number with what BerUniversalTagNumberSelector
 * expects for the sample's type, then delegates to BerDecoderUtilImpl using settings captured once
 * from AttributeInfo in the constructor. Scalars and strings come back as the decoded value,
 * boxed. Datetime, sequence and choice return either the sample itself or, when cloning is on, a
 * clone or new instance passed to the decoder. Nothing resets the counter, so BytesConsumed totals
 * every call on one instance.
 */
using System;
using System.IO;
using System.Text;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    class BerDecoderUtilUniversalManipulator : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.ObjectAttributeManipulator
    {
        private readonly Talrotrolp.Bravelor.Internal.Infrastructure.Io.ByteBufferInputStream bbis = null;
        /// <summary>
        /// Formatting mode, unsigned flag and date-time type are copied from the AttributeInfo once
        /// and reused for every manipulate call.
        /// </summary>
        private readonly int formattingMode = 0;
        private readonly bool isUnsigned = false;
        /// <summary>
        /// When true, a Datetime sample is cloned and a sequence or choice is replaced by
        /// CreateNewInstance, so the caller's sample object is not the one passed to the decoder.
        /// </summary>
        private readonly bool isCreateNewEncodeable = false;
        private readonly DateTimeType datetimeType = null;
        private readonly Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BytesConsumedCounter counter = null;
        /// <summary>
        /// Kept whole because every tag-number selector call takes it alongside the sample.
        /// </summary>
        private readonly AttributeInfo attributeInfo = null;

        public BerDecoderUtilUniversalManipulator(Talrotrolp.Bravelor.Internal.Infrastructure.Io.ByteBufferInputStream bbis,
                        bool isCloneEncodeables,
                        AttributeInfo ainfo)
        {
            this.bbis = bbis;
            this.formattingMode = ainfo.formattingMode();
            this.isUnsigned = ainfo.isUnsigned();
            this.isCreateNewEncodeable = isCloneEncodeables;
            this.datetimeType = ainfo.dateTimeType();
            counter = new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BytesConsumedCounter();
            this.attributeInfo = ainfo;
        }

        /// <summary>
        /// obj acts as a type sample; for scalars its value only picks the expected tag number and
        /// is passed through to the decoder.
        /// </summary>
        public virtual Object manipulate(Object obj)
        {
            // A null has no runtime type to dispatch on, so it is rejected before anything is
            // read.
            if (null == obj)
            {
                throw new System.ArgumentException("Null universal element");
            }
            // Class 0 is the BER universal class; any other class aborts before the identifier
            // octets are read.
            int tagClass = Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUtil.PeekTagClass(bbis);
            if (tagClass != 0)
            {
                throw new System.IO.IOException("Unexpected tagClass in stream");
            }
            // The tag type comes from the stream rather than a stored setting, and it is what each
            // decode call below receives.
            int actualTagType = Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUtil.PeekTagType(bbis);
            // Only this read of the three is given the counter, so the identifier octets count
            // toward BytesConsumed.
            int actualTagNumber = Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUtil.GetIdentifierOctets(bbis, counter);
            // Each branch either returns or throws, so the first matching type test decides the
            // whole path.
            if (obj is bool)
            {
                bool b = (bool)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(b, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, b,
                            actualTagType, this.formattingMode, counter);
            }
            if (obj is byte)
            {
                byte b = (byte)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(b, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, b,
                            actualTagType, this.formattingMode, isUnsigned,
                            counter);
            }
            if (obj is char)
            {
                char c = (char)obj;
                byte b = (byte)c;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(b, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    (char) BerDecoderUtilImpl.Decode(bbis, b, actualTagType,
                            this.formattingMode, isUnsigned, counter);
            }
            if (obj is byte[])
            {
                byte[] bytes = (byte[])obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(bytes, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, bytes,
                            actualTagType, this.formattingMode, isUnsigned,
                            counter);
            }
            if (obj is short)
            {
                short s = (short)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(s, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, s, actualTagType,
                            this.formattingMode, isUnsigned, counter);
            }
            if (obj is int)
            {
                int i = (int)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(i, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, i, actualTagType,
                            this.formattingMode, isUnsigned, counter);
            }
            if (obj is uint)
            {
                uint i = (uint)obj;
                // The uint is widened to long for selection and decoding, so 3000000000 stays
                // positive; the decoded long is cast back to uint, keeping its low 32 bits.
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select((long)i, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    (uint)BerDecoderUtilImpl.Decode(bbis, (long)i, actualTagType,
                            this.formattingMode, isUnsigned, counter);
            }
            if (obj is long)
            {
                long l = (long)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(l, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, l, actualTagType,
                            this.formattingMode, isUnsigned, counter);
            }
            if (obj is float)
            {
                float f = (float)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(f, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return BerDecoderUtilImpl.Decode(bbis, f,
                        actualTagType, this.formattingMode, counter);
            }
            if (obj is double)
            {
                double d = (double)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(d, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return BerDecoderUtilImpl.Decode(bbis, d,
                        actualTagType, this.formattingMode, counter);
            }
            if (obj is string)
            {
                string s = (string)obj;
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(s, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                return
                    BerDecoderUtilImpl.Decode(bbis, s, actualTagType,
                            this.formattingMode, counter);
            }
            if (obj is Datetime)
            {
                Datetime dt = (Datetime)obj;
                if (isCreateNewEncodeable)
                {
                    dt = (Datetime)dt.Clone();
                }
                bool match = false;
                // The Datetime selector yields several acceptable tag numbers, and a match on any
                // one of them is enough.
                foreach (int expectedTag in Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select(dt, attributeInfo))
                {
                    if (expectedTag == actualTagNumber)
                    {
                        match = true;
                    }
                }
                if (!match)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                // The decoder's result is not used; dt, the sample or its clone, is what gets
                // returned.
                BerDecoderUtilImpl.Decode(bbis, dt, actualTagType,
                        this.formattingMode, this.datetimeType, counter);
                return dt;
            }
            // Sequence is tested before choice, so an object implementing both takes the sequence
            // path.
            if (obj is IEncodableSequence)
            {
                IEncodableSequence seq = (IEncodableSequence)obj;
                if (isCreateNewEncodeable)
                {
                    seq = (IEncodableSequence)CreateNewEncodeable(seq);
                }
                // The cast to IEncodable selects the selector overload shared by sequences and
                // choices.
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select((IEncodable)seq, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                BerDecoderUtilImpl.Decode(bbis, seq, actualTagType,
                        this.formattingMode, counter);
                return seq;
            }
            if (obj is IEncodableChoice)
            {
                IEncodableChoice choice = (IEncodableChoice)obj;
                if (isCreateNewEncodeable)
                {
                    choice = (IEncodableChoice)CreateNewEncodeable(choice);
                }
                if (Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber.BerUniversalTagNumberSelector.Select((IEncodable)choice, attributeInfo) != actualTagNumber)
                {
                    throw new System.IO.IOException("Unexpected tagNumber in stream");
                }
                BerDecoderUtilImpl.Decode(bbis, choice,
                        actualTagType, this.formattingMode, counter);
                return choice;
            }
            // Reached after the identifier octets have already been read and counted, for any type
            // not listed above.
            throw new ArgumentException(string.Format("Unsupported object type for manipulate {0}", obj.GetType()));
        }

        /// <summary>
        /// Sum over all manipulate calls on this instance, since the counter is never reset here.
        /// </summary>
        public virtual int BytesConsumed()
        {
            return counter.BytesConsumed;
        }

        /// <summary>
        /// Any exception from CreateNewInstance becomes an IOException whose message holds the
        /// type's full name and the original message; the original exception is not attached.
        /// </summary>
        private static object CreateNewEncodeable(IEncodable obj)
        {
            try
            {
                return obj.CreateNewInstance();
            }
            catch (Exception e)
            {
                StringBuilder sb = new StringBuilder("CreateNewInstance failed for ");
                sb.Append(obj.GetType().FullName);
                sb.Append(" ");
                sb.Append(e.Message);
                throw new System.IO.IOException(sb.ToString());
            }
        }
    }
}
