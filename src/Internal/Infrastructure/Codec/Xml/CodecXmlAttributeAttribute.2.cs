using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml {
	/// <summary>
	/// Indicates that the decorated object is a type's property that represents an XML attribute.
	/// </summary>
	/// <remarks>
	/// If the property is a <see cref="System.String"/> then the raw value will be assigned to it as is.
	/// <para/>
	/// If the property type is any other type then the raw <see cref="System.String"/>
	/// will be parsed accordingly.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class CodecXmlAttributeAttribute : Attribute {
		/// <exception cref="PreconditionException">
		/// <see langword="null"/> <paramref name="attributeName"/> specified.
		/// </exception>
		public CodecXmlAttributeAttribute(String attributeName) {
			// A null name is rejected here, so every registered attribute key is non-null.
			Precondition.ParameterNotNull(attributeName, nameof(attributeName));

			// This is matched case-sensitively against the qualified attribute name. Names
			// starting with "xmlns" never match, because those attributes are skipped.
			AttributeName = attributeName;
		}

		public String AttributeName {
			get;
		}
	}
}
