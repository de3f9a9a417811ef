using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor {namespace Internal {namespace Infrastructure {namespace Codec {namespace Ber {
    
	/// <summary>
	/// Maps a value's CLR type to a universal tag number. Integer widths share Int, so the reverse
	/// mapping is not unique.
	/// </summary>
	internal class BerUniversalTagNumberSelector
	{
		public static int Select( Boolean b, AttributeInfo ainfo)
		{
			return Bool;
		}

		public static int Select( Byte b, AttributeInfo ainfo)
		{
			return Int;
		}

		public static int Select( byte[] ba, AttributeInfo ainfo)
		{
			// Flags are masked off with TypeMask before the switch, as in the string overload, so
			// only the base mode decides.
			switch(ainfo.formattingMode() & BerConstants.TypeMask)
			{
				case BerConstants.Default:
				case BerConstants.Base64:
				case BerConstants.Hex:
				case BerConstants.Text:
					return OctetString;
				default:
					return Utf8String;
			}
		}

		public static int Select( Int16 s, AttributeInfo ainfo)
		{
			return Int;
		}

		public static int Select( Int32 i, AttributeInfo ainfo)
		{
            // Enumeration attributes normally encode as Enumeration. Only an INT32 array datatype
            // keeps the plain Int tag.
            if (ainfo.isEnumerationType())
            {
                if (ainfo.arrayDatatype().GetValueOrDefault() == Datatype.STRING)
                {
                    return Enumeration;
                }
                else if (ainfo.arrayDatatype().GetValueOrDefault() == Datatype.INT32)
                {
                    return Int;
                }

                return Enumeration;
            }
            return Int;
		}

		public static int Select( Int64 l, AttributeInfo ainfo)
		{
			return Int;
		}

		public static int Select( Single f, AttributeInfo ainfo)
		{
			return Real;
		}

		public static int Select( Double d, AttributeInfo ainfo)
		{
		  return Real;
		}

		public static int Select( string s, AttributeInfo ainfo)
		{
			// Flags are masked off, so only the base mode decides: Base64 or Hex text travels as
			// OctetString.
			var formattingMode = ainfo.formattingMode() & BerConstants.TypeMask;
			if (formattingMode == BerConstants.Base64 || formattingMode == BerConstants.Hex)
			{
				return OctetString;
			}

			return Utf8String;
		}

		public static int Select( IEncodable encodableObject, AttributeInfo ainfo)
		{
			return Sequence;
		}

		public static int[] Select( Datetime dateTime, AttributeInfo ainfo)
		{
			return DateTimeTags;
		}

		// BER Types for the datatypes that are legal in Schema instances.
		// Note that this mapping does not necessarily have a unique reverse
		// mapping.
		// For example, VisibileStrings can be used to represent dates, times, or
		// datetimes. The translation between JAVA type and BER type is performed
		// to communicate data across the network, hence the ability to infer the
		// datatype is incorrect is not crucial.

		const int Bool = 1;
		const int Int = 2;
		const int OctetString = 4;
		const int Real = 9;
		const int Enumeration = 10;
		const int Utf8String = 12;
		const int Sequence = 16;
		const int VisibleString = 26;

		/// <summary>
		/// A Datetime has two candidate tags, VisibleString and then OctetString. The encoder uses
		/// the first.
		/// </summary>
		static readonly int[] DateTimeTags = {VisibleString, OctetString};
	}
}}}}}
