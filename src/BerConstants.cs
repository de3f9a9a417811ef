namespace Talrotrolp.Bravelor {namespace Internal {namespace Infrastructure {namespace Codec {namespace Ber {

	using System;

	/// <summary>
	/// The tag class and tag type bits are ORed into the first tag octet. For example, Application
	/// | Constructed gives 0x60.
	/// </summary>
	internal class BerConstants
	{
		// Tag Classes: These appear in the Tag Octets of BER encoded values
		public const int Universal        = 0x0;
		public const int Application      = 0x40; // Used when encoding Schemas
		public const int ContextSpecific  = 0x80;
		public const int Private          = 0xC0;

		// Tag Types: These appear in the Tag Octets of BER encoded values
		public const int Primitive        = 0x0;
		public const int Constructed      = 0x20;

		// The same values under the names the encoders and decoders use.
		public const int CONTEXT_SPECIFIC = ContextSpecific;
		public const int TAG_CONTEXT      = ContextSpecific;
		public const int PRIMITIVE        = Primitive;
		public const int FORM_PRIMITIVE   = Primitive;
		public const int CONSTRUCTED      = Constructed;
		public const int FORM_CONSTRUCTED = Constructed;
		public const int BER_CONSTRUCTED  = Constructed;

		// BPE Formatting modes: These appear in the Tag Octets of BER encoded
		// values. The differentiation between text and list modes are
		// necessary for the receiving serialization/deserialization code to
		// know which of the individual values to use for an encodable
		// sequence.
		public const int Default          = 0x0;
		public const int Dec              = 0x1;
		public const int Hex              = 0x2;
		public const int Base64           = 0x3;
		public const int Text             = 0x4;
		public const int List             = 0x5;

		// Flags that are also stored in the formatting mode.
		public const int TypeMask	    = 0x00000007;
		public const int IsUntagged     = 0x00010000;
		public const int IsAttribute    = 0x00020000;
		public const int IsSimpleContent= 0x00040000;
		public const int IsNillable     = 0x00080000;
		public const int FlagsMask	    = 0x000F0000;

		// Minimum length for various temporal data types
		public const int DateMinTextLength = 6;
		public const int DateMinExplicitTzLength = 4;

		public const int TimeMinTextLength = 7;
		public const int TimeMinExplicitTzLength = 5;

		public const int DatetimeMinTextLength = 10;
		public const int DatetimeMinExplicitTzLength = 7;

        public static readonly DateTime BbEpoch = new DateTime(2020, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
	}
}}}}}
