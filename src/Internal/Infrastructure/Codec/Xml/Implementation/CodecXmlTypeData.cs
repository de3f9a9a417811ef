/*
 * Reflects a type once. When the type is generic it records the generic definition and arguments;
 * both stay null otherwise. It indexes the type's properties by XML name into separate attribute
 * and element dictionaries. The deserializer uses this data to spot List<T> and Nullable<T>, to
 * look up properties by name, and to choose between recursing and parsing text through
 * HasDeserializableProperties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

using System.Linq;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml.Implementation {
	internal class CodecXmlTypeData {
		private readonly Dictionary<String, CodecXmlPropertyData> attributeProperties =
			new Dictionary<String, CodecXmlPropertyData>();

		private readonly Dictionary<String, CodecXmlPropertyData> elementProperties =
			new Dictionary<String, CodecXmlPropertyData>();

		public CodecXmlTypeData(Type type) {
			Precondition.ParameterNotNull(type, nameof(type));

			Type = type;

			CacheGenericType();
			CacheXmlProperties();
		}

		public Type Type {
			get;
		}

		public Type GenericTypeDefinition {
			get;
			private set;
		}

		public IReadOnlyList<Type> GenericTypeArguments {
			get;
			private set;
		}

		public Boolean HasDeserializableProperties => AttributeProperties.Count > 0 || ElementProperties.Count > 0;

		public IReadOnlyDictionary<String, CodecXmlPropertyData> AttributeProperties => attributeProperties;

		public IReadOnlyDictionary<String, CodecXmlPropertyData> ElementProperties => elementProperties;

		private void CacheGenericType() {
			if (!Type.IsGenericType) {
				return;
			}

			GenericTypeDefinition = Type.GetGenericTypeDefinition();
			GenericTypeArguments = Type.GenericTypeArguments.ToList();
		}

		private void CacheXmlProperties() {
			var properties = Type.GetProperties();

			foreach (var property in properties) {
				var data = new CodecXmlPropertyData(property);

				// Properties without a mapping attribute are skipped by the null check. The first
				// callback handles attribute mappings and the second element mappings. Two
				// properties mapped to the same name make Add throw ArgumentException.
				data.XmlAttribute?.Do(
					attribute => { attributeProperties.Add(attribute.AttributeName, data); },
					attribute => { elementProperties.Add(attribute.ElementName, data); }
				);
			}
		}
	}
}
