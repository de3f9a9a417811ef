using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml {
	/// <summary>
	/// Indicates that the decorated object is a type's property that represents an XML element.
	/// </summary>
	/// <remarks>
	/// If the property is a <see cref="System.String"/> then the xml element's InnerText will be assigned to it as is.
	/// <para/>
	/// If the property type is a scalar type (<see cref="System.Int32"/>, <see cref="System.Boolean"/>, etc.)
	/// it the xml element's innerText will be parsed accordingly.
	/// <para/>
	/// If the property type is any other type then, that type will be processed recursively and
	/// assigned to the property upon completion.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class CodecXmlElementAttribute : Attribute {
		/// <exception cref="PreconditionException">
		/// <see langword="null"/> <paramref name="elementName"/> specified.
		/// </exception>
		public CodecXmlElementAttribute(String elementName) {
			// A null name is rejected here, so every registered element key is non-null.
			Precondition.ParameterNotNull(elementName, nameof(elementName));

			// This is matched case-sensitively against the element's qualified name. Two
			// properties with the same name on one type make type data construction throw.
			ElementName = elementName;
		}

		public String ElementName {
			get;
		}
	}
}
