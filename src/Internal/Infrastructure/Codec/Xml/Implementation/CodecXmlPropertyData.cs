/*
 * Captures two facts for one reflected property, both computed once in the constructor. First,
 * whether its type is a constructed List<T>: if so, List caches the Add method, otherwise List
 * stays null. Second, which XML mapping attribute decorates it, stored as a union in XmlAttribute,
 * which stays null when neither attribute is present.
 */
using System.Reflection;

using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System.Linq;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml.Implementation {
	internal class CodecXmlPropertyData {
		public CodecXmlPropertyData(PropertyInfo property) {
			Precondition.ParameterNotNull(property, nameof(property));

			Property = property;

			CacheList();
			CacheXmlAttribute();
		}

		public PropertyInfo Property {
			get;
		}

		public CodecXmlListData List {
			get;
			private set;
		}

		public Union<CodecXmlAttributeAttribute, CodecXmlElementAttribute> XmlAttribute {
			get;
			private set;
		}

		private void CacheList() {
			var type = Property.PropertyType;

			if (type.IsConstructedGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) {
				List = new CodecXmlListData(type);
				return;
			}
		}

		private void CacheXmlAttribute() {
			// SingleOrDefault throws InvalidOperationException when a property carries both an
			// attribute mapping and an element mapping.
			var attribute = Property.GetCustomAttributes().SingleOrDefault(x => x is CodecXmlAttributeAttribute || x is CodecXmlElementAttribute);
			if (attribute is CodecXmlAttributeAttribute xmlAttribute) {
				XmlAttribute = Union<CodecXmlAttributeAttribute, CodecXmlElementAttribute>.Create(xmlAttribute);
			} else if (attribute is CodecXmlElementAttribute xmlElement) {
				XmlAttribute = Union<CodecXmlAttributeAttribute, CodecXmlElementAttribute>.Create(xmlElement);
			}
		}
	}
}
