/*
 * Encodes one value, passed in as a plain object, as a BER element of the Universal tag class into
 * the shared output stream. visit tests the runtime type, asks BerUniversalTagNumberSelector for
 * the universal tag number that fits that type and the attribute's settings, and hands value,
 * class, tag number and formatting mode to the matching BerEncoderUtilImp.Encode overload. The
 * formatting mode, signedness and date-time kind are read from the AttributeInfo once in the
 * constructor, so one instance serves every value of a single attribute.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
namespace Talrotrolp.Bravelor {namespace Internal {namespace Infrastructure {namespace Codec {namespace Encodable {
    
	internal sealed class BerEncoderUtilUniversalVisitor : ObjectAttributeVisitor
	{
		readonly ByteBufferOutputStream bbos;
		/// <summary>
		/// Copied from ainfo at construction and reused unchanged by every visit call; the full
		/// ainfo is kept as well because the tag selectors take it.
		/// </summary>
		readonly int                    formattingMode;
		readonly bool                   isUnsigned;
		readonly DateTimeType           dateTimeType;
		readonly AttributeInfo          ainfo;

		public BerEncoderUtilUniversalVisitor( ByteBufferOutputStream bbos, AttributeInfo ainfo)
		{
			this.bbos = bbos;
			this.formattingMode = ainfo.formattingMode();
			this.isUnsigned = ainfo.isUnsigned();
			this.dateTimeType = ainfo.dateTimeType();
			this.ainfo = ainfo;
		}

		public int visit(object t)
		{
			// A null value cannot be matched to any type test below, so it is rejected with an
			// ArgumentException instead of writing an empty element.
			if (t == null)
			{
				throw new System.ArgumentException( "Null universal element");
			}
			else if (t is bool)
			{
				bool b = (bool)t;
				// Booleans always get universal tag number 1; the tag class passed here is
				// Universal (0) for every branch.
				return BerEncoderUtilImp.Encode( bbos, b, BerConstants.Universal, BerUniversalTagNumberSelector.Select( b, ainfo), formattingMode);
			}
			else if (t is short)
			{
				short s = (short)t;
				return BerEncoderUtilImp.Encode( bbos, s, BerConstants.Universal, BerUniversalTagNumberSelector.Select( s, ainfo), formattingMode, isUnsigned);
			}
			else if (t is byte[])
			{
				byte[] ba = (byte[])t;
				return BerEncoderUtilImp.Encode( bbos, ba, BerConstants.Universal, BerUniversalTagNumberSelector.Select( ba, ainfo), formattingMode);
			}
			else if (t is byte)
			{
				byte b = (byte)t;
				return BerEncoderUtilImp.Encode( bbos, b, BerConstants.Universal, BerUniversalTagNumberSelector.Select( b, ainfo), formattingMode, isUnsigned);
			}
			else if (t is char)
			{
				// Only the low 8 bits of the character code survive the cast, so 'A' (65) is
				// written as the byte 65, using the same tag choice as a real byte.
				byte b = (byte)(char)t;
				return BerEncoderUtilImp.Encode( bbos, b, BerConstants.Universal, BerUniversalTagNumberSelector.Select( b, ainfo), formattingMode, isUnsigned);
			}
			else if (t is int)
			{
				int i = (int)t;
				// The tag is Int (2) unless ainfo marks an enumeration, in which case it is
				// Enumeration (10) except when the array datatype is INT32, which stays Int (2).
				return BerEncoderUtilImp.Encode( bbos, i, BerConstants.Universal, BerUniversalTagNumberSelector.Select( i, ainfo), formattingMode, isUnsigned);
			}
			else if (t is uint)
            {
				// The bits are reinterpreted as a signed int, so 3000000000 arrives as
				// -1294967296; isUnsigned is passed with it to the encoder.
				int i = (int)(uint)t;
				return BerEncoderUtilImp.Encode(bbos, i, BerConstants.Universal, BerUniversalTagNumberSelector.Select(i, ainfo), formattingMode, isUnsigned);
			}
			else if (t is long)
			{
				long l = (long)t;
				return BerEncoderUtilImp.Encode( bbos, l, BerConstants.Universal, BerUniversalTagNumberSelector.Select( l, ainfo), formattingMode, isUnsigned);
			}
			else if (t is float)
			{
				float f = (float)t;
				return BerEncoderUtilImp.Encode( bbos, f, BerConstants.Universal, BerUniversalTagNumberSelector.Select( f, ainfo), formattingMode);
			}
			else if (t is double)
			{
				double d = (double)t;
				return BerEncoderUtilImp.Encode( bbos, d, BerConstants.Universal, BerUniversalTagNumberSelector.Select( d, ainfo), formattingMode);
			}
			else if (t is string)
			{
				string s = (string)t;
				// The tag depends on the base formatting mode with flags masked off: mode
				// 0x00010003 masks to Base64 (3) and gives OctetString (4), while Default or Text
				// gives Utf8String (12).
				return BerEncoderUtilImp.Encode( bbos, s, BerConstants.Universal, BerUniversalTagNumberSelector.Select( s, ainfo), formattingMode);
			}
			else if (t is IEncodableSequence)
			{
				IEncodableSequence seq = (IEncodableSequence)t;
				// Sequences and choices both map to universal tag Sequence (16) through the
				// IEncodable selector overload.
				return BerEncoderUtilImp.Encode( bbos, seq, BerConstants.Universal, BerUniversalTagNumberSelector.Select( (IEncodable)seq, ainfo), formattingMode);
			}
			else if (t is IEncodableChoice)
			{
				IEncodableChoice c = (IEncodableChoice)t;
				return BerEncoderUtilImp.Encode( bbos, c, BerConstants.Universal, BerUniversalTagNumberSelector.Select( (IEncodable)c, ainfo), formattingMode);
			}
			else if (t is Datetime)
			{
				// Select returns the pair {VisibleString, OctetString}, so index 0 makes the tag
				// number 26; dateTimeType tells the encoder which parts of the value to write.
				Datetime dateTime = (Datetime)t;
				// Encode the first tag found in the Datetime representation
				return BerEncoderUtilImp.Encode( bbos, dateTime, BerConstants.Universal, BerUniversalTagNumberSelector.Select( dateTime, ainfo)[0], formattingMode, dateTimeType);
			}

			// Any type not tested above writes nothing to the stream and returns 0.
			return 0;
		}
	}
}}}}}
