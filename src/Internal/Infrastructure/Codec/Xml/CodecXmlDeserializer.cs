/*
 * Builds an object from XML by reflection. The Deserialize overloads wrap strings and streams as
 * TextReaders. They open an XmlReader that drops comments, whitespace, processing instructions and
 * DTDs, then position it on the root and store it in the reader field. RecursiveDeserialize
 * creates the target instance, maps the element's attributes onto properties, then walks the child
 * elements: each child is skipped, appended to a List<T>, recursed into, or parsed from text by
 * ParseStringValue. Type metadata comes from a CodecXmlReflectionCache that is either process-wide
 * or private to the instance. Because the reader field is shared by all the recursive helpers, one
 * instance handles one document at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml {
	/// <remarks>
	/// This is a simple de-serializer for types whose properties are decorated with
	/// <see cref="CodecXmlAttributeAttribute"/> or <see cref="CodecXmlElementAttribute"/>.
	/// The implementation is using reflection and caches everything necessary for each type of class that is deserialized.
	/// It's not thread safe.
	/// </remarks>
	internal class CodecXmlDeserializer {
		/// <summary>
		/// Buffer size in characters for the StreamReader that wraps caller streams.
		/// </summary>
		private const Int32 StreamReaderBufferSize = 4096;

		/// <summary>
		/// One lazily created cache shared by every deserializer made through
		/// CreateWithSharedCache.
		/// </summary>
		private static readonly LazyInstance<CodecXmlReflectionCache> SharedCache =
			new LazyInstance<CodecXmlReflectionCache>();
		
		private readonly CodecXmlReflectionCache reflection;
		private readonly static Logger Logger = LoggerCreator.CreateUnscoped("CodecXmlDeserializer");
		/// <summary>
		/// Assigned by Deserialize&lt;T&gt;(TextReader) before recursion starts. Every helper reads
		/// from and advances this reader.
		/// </summary>
		private XmlReader reader;

		private CodecXmlDeserializer(CodecXmlReflectionCache reflection) {
			Precondition.ParameterNotNull(reflection, "reflection");
			this.reflection = reflection;
		}

		public static CodecXmlDeserializer CreateWithSharedCache() {
			return new CodecXmlDeserializer((CodecXmlReflectionCache) SharedCache);
		}

		/// <summary>
		/// Type metadata built here is not shared with any other deserializer.
		/// </summary>
		public static CodecXmlDeserializer CreateWithIsolatedCache() {
			return new CodecXmlDeserializer(new CodecXmlReflectionCache());
		}

		public T Deserialize<T>(String xml) {
			Precondition.ParameterNotNull(xml, nameof(xml));

			using (var stringReader = new StringReader(xml)) {
				return Deserialize<T>(stringReader);
			}
		}

		public T Deserialize<T>(Stream xml) {
			Precondition.ParameterNotNull(xml, nameof(xml));

			// Defaults to UTF-8 but honours a byte-order mark. The final true (leaveOpen) keeps
			// the caller's stream open after the reader is disposed.
			using (var streamReader = new StreamReader(xml, Encoding.UTF8, true, StreamReaderBufferSize, true)) {
				return Deserialize<T>(streamReader);
			}
		}

		public T Deserialize<T>(TextReader textReader) {
			Precondition.ParameterNotNull(textReader, nameof(textReader));

			// CloseInput false leaves the TextReader open; the string and stream overloads dispose
			// their own readers in their using blocks.
			var xmlReaderSettings = new XmlReaderSettings {
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = true,
				IgnoreComments = true,
				DtdProcessing = DtdProcessing.Ignore,
				CloseInput = false
			};
			using (var xmlReader = XmlReader.Create(textReader, xmlReaderSettings)) {
				// Read returns false on empty input, which is then reported as a missing root
				// element.
				var ready = xmlReader.Read();

				// If the first node is the XML declaration, read to the next one.
				if (ready && xmlReader.NodeType == XmlNodeType.XmlDeclaration) {
					ready = xmlReader.Read();
				}

				if (!ready) {
					throw new ArgumentException("The specified xml stream does not have a root element.");
				}

				// The reader is now on the root element's start tag, which RecursiveDeserialize
				// requires.
				reader = xmlReader;
				return (T) RecursiveDeserialize(typeof(T));
			}
		}

		/// <summary>
		/// Trims the text, then picks a parser from the exact target type; a Nullable&lt;T&gt; uses
		/// the same parser as T. For example, " 42 " for an Int32? property becomes "42", which
		/// returns a boxed 42. Any parse failure throws ArgumentException.
		/// </summary>
		private static Object ParseStringValue(CodecXmlTypeData expectedTypeData, String stringValue) {
			Precondition.ParameterNotNull(expectedTypeData, nameof(expectedTypeData));
			Precondition.ParameterNotNull(stringValue, nameof(stringValue));
			stringValue = stringValue.Trim();

			if (expectedTypeData.Type == typeof(String)) {
				return stringValue;
			}

			if (expectedTypeData.Type == typeof(Int16) || expectedTypeData.Type == typeof(Int16?)) {
				return Parse<Int16>(Int16.TryParse);
			}

			if (expectedTypeData.Type == typeof(Int32) || expectedTypeData.Type == typeof(Int32?)) {
				return Parse<Int32>(Int32.TryParse);
			}

			if (expectedTypeData.Type == typeof(Int64) || expectedTypeData.Type == typeof(Int64?)) {
				return Parse<Int64>(Int64.TryParse);
			}

			// These TryParse overloads read with the invariant culture.
			if (expectedTypeData.Type == typeof(Single) || expectedTypeData.Type == typeof(Single?)) {
				return Parse<Single>((String s, out Single r) => Single.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r));
			}

			if (expectedTypeData.Type == typeof(Double) || expectedTypeData.Type == typeof(Double?)) {
				return Parse<Double>((String s, out Double r) => Double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r));
			}

			if (expectedTypeData.Type == typeof(Byte) || expectedTypeData.Type == typeof(Byte?)) {
				return Parse<Byte>(Byte.TryParse);
			}

			if (expectedTypeData.Type == typeof(Boolean) || expectedTypeData.Type == typeof(Boolean?)) {
				return Parse<Boolean>(Boolean.TryParse);
			}

			if (expectedTypeData.Type == typeof(Char) || expectedTypeData.Type == typeof(Char?)) {
				return Parse<Char>(Char.TryParse);
			}

			// The Datetime instance is filled in place by the parser; a false return throws
			// instead of returning a partly filled value.
			if (expectedTypeData.Type == typeof(Datetime)) {
				var datetime = new Datetime();
				var success = DatetimeIso8601Util.parseDatetimeTz(stringValue, datetime);
				if (!success) {
					FailedForUnknownReason();
				}

				return datetime;
			}

			// An enum target is either a plain enum or a Nullable<enum>, which is read from the
			// cached generic data.
			var expectedEnumTypeData = default(Type);
			if (expectedTypeData.Type.IsEnum) {
				expectedEnumTypeData = expectedTypeData.Type;
			}
			else if (
					expectedTypeData.GenericTypeDefinition == typeof(Nullable<>)
				&& expectedTypeData.GenericTypeArguments[0].IsEnum
			) {
				expectedEnumTypeData = expectedTypeData.GenericTypeArguments[0];
			}

			if (expectedEnumTypeData != null) {
				// Only defined member names pass this check. A numeric string such as "1" is
				// rejected before Enum.Parse runs.
				if (!Enum.IsDefined(expectedEnumTypeData, stringValue)) {
					FailedForUnknownReason();
				}

				return Enum.Parse(expectedEnumTypeData, stringValue, true);
			}

			// Any other type lands here; ProcessCurrentAttribute wraps this exception in an
			// ArgumentException.
			throw new NotSupportedException($"Unexpected type '{expectedTypeData.Type}'.");

			// -----------

			T Parse<T>(TryParseFunc<T> func) {
				var success = func(stringValue, out T value);
				if (!success) {
					FailedForUnknownReason();
				}

				return value;
			}

			void FailedForUnknownReason() {
				throw new ArgumentException(
					"The parsing function for the expected type"
					+ $"'{expectedTypeData.Type}' failed parsing for the specified "
					+ $"value '{stringValue}' for an unknown reason.");
			}
		}

		/// <summary>
		/// Matches the shape of TryParse, so method groups such as Int32.TryParse convert to it
		/// directly.
		/// </summary>
		private delegate Boolean TryParseFunc<T>(String value, out T result);

		/// <summary>
		/// Requires the reader on an element's start tag and a target type with a public
		/// parameterless constructor. It returns with the reader on that element's end tag, or on
		/// the element itself when it is empty.
		/// </summary>
		private Object RecursiveDeserialize(Type instanceType) {
			Precondition.ParameterNotNull(instanceType, nameof(instanceType));

			var instance = Activator.CreateInstance(instanceType);
			var instanceTypeData = reflection.GetTypeData(instanceType);

			while (reader.MoveToNextAttribute()) {
				ProcessCurrentAttribute(instance, instanceTypeData);
			}

			// Moves back from the last attribute to the element so that IsEmptyElement and Read
			// work from the element node.
			reader.MoveToElement();

			// An empty element such as <x a="1"/> has no end-tag node. Reading on would consume
			// the parent's content.
			if (reader.IsEmptyElement) {
				return instance;
			}

			// Each child handler must leave the reader on the child's last node, so the next Read
			// reaches the next sibling or this element's end tag.
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.EndElement) {
					break;
				}

				ProcessCurrentChildElement(instance, instanceTypeData);
			}

			return instance;
		}

		/// <summary>
		/// Matching uses XmlReader.Name, the qualified name, so a prefixed attribute p:id must be
		/// registered as "p:id". Unknown names are logged and ignored. Any parse or set failure is
		/// rethrown with the value, target type and property name.
		/// </summary>
		private void ProcessCurrentAttribute(Object instance, CodecXmlTypeData instanceTypeData) {
			Precondition.ParameterNotNull(instance, nameof(instance));
			Precondition.ParameterNotNull(instanceTypeData, nameof(instanceTypeData));

			var attributeName = reader.Name;

			// Skip xmlns.
			if (reader.Name.StartsWith("xmlns")) {
				return;
			}

			if (!instanceTypeData.AttributeProperties.TryGetValue(attributeName, out var attributePropertyData)) {
				Logger.Info(
					"Skipping '{0}'. Attribute name does not match any xml property on current deserialization target type '{1}'.",
					attributeName, instanceTypeData.Type);
				return;
			}

			var property = attributePropertyData.Property;
			var targetType = property.PropertyType;
			var targetTypeData = reflection.GetTypeData(targetType);

			var stringValue = reader.Value;
			try {
				var value = ParseStringValue(targetTypeData, stringValue);
				property.SetValue(instance, value);
			} catch (Exception e) {
				throw new ArgumentException(
					$"Failed to parse string value '{stringValue}' into type "
					+ $"'{targetType}' for property '{property.Name}'.",
					e);
			}
		}

		/// <summary>
		/// Unknown elements are skipped together with their whole subtree. A List&lt;&gt; property
		/// gets one item per matching element. Any other property is assigned, so a repeated
		/// non-list element leaves the last value.
		/// </summary>
		private void ProcessCurrentChildElement(Object instance, CodecXmlTypeData instanceTypeData) {
			Precondition.ParameterNotNull(instance, nameof(instance));
			Precondition.ParameterNotNull(instanceTypeData, nameof(instanceTypeData));

			var elementName = reader.Name;

			if (!instanceTypeData.ElementProperties.TryGetValue(elementName, out var elementPropertyData)) {
				Logger.Info(
					"Skipping '{0}'. Element name does not match any xml property on current deserialization target type '{1}'.",
					elementName, instanceTypeData.Type);
				SkipToEndElement();
				return;
			}

			var property = elementPropertyData.Property;
			var targetType = property.PropertyType;
			var targetTypeData = reflection.GetTypeData(targetType);

			// GenericTypeDefinition is null for non-generic types, so this comparison is then
			// false.
			if (targetTypeData.GenericTypeDefinition == typeof(List<>)) {
				ProcessListElement(instance, elementPropertyData, targetTypeData);
				return;
			}
			
			var value = DeserializeElement(targetType);

			property.SetValue(instance, value);
		}

		/// <summary>
		/// Leaves the reader on the skipped element's end tag. For example, starting at depth 2, it
		/// reads through the children at depth 3 and deeper and stops at the closing tag back at
		/// depth 2.
		/// </summary>
		private void SkipToEndElement() {
			if (reader.IsEmptyElement) {
				return;
			}

			var targetDepth = reader.Depth;
			do {
				reader.Read();
			} while (reader.Depth > targetDepth);
		}

		/// <summary>
		/// Appends one item per matching sibling element; three &lt;item&gt; siblings give three
		/// Add calls. A null list property gets a new list on the first item, while a list already
		/// set by the constructor is reused.
		/// </summary>
		private void ProcessListElement(
			Object instance,
			CodecXmlPropertyData propertyData,
			CodecXmlTypeData propertyTypeData
		) {
			Precondition.ParameterNotNull(instance, nameof(instance));
			Precondition.ParameterNotNull(propertyData, nameof(propertyData));

			var property = propertyData.Property;
			// Non-null here because CodecXmlPropertyData caches list data for every constructed
			// List<> property.
			var listData = propertyData.List;

			var list = property.GetValue(instance);
			if (list == null) {
				list = Activator.CreateInstance(propertyTypeData.Type);
				property.SetValue(instance, list);
			}
			
			var elementType = propertyTypeData.GenericTypeArguments[0];
			var elementName = reader.Name;
			try {
				var value = DeserializeElement(elementType);

				listData.AddMethod.Invoke(list, new [] {value});
			}
			catch (Exception e) {
				throw new ArgumentException(
					$"Failed to deserialize child element '{elementName}' into list item type '{elementType}' for "
					+ $"property '{property.Name}'.",
					e
				);
			}
		}

		/// <summary>
		/// A type with at least one mapped attribute or element property is recursed into. Any
		/// other type is read as element text and parsed, so an undecorated class ends in
		/// NotSupportedException.
		/// </summary>
		private Object DeserializeElement(Type type) {
			var typeData = reflection.GetTypeData(type);

			Object value;

			if (typeData.HasDeserializableProperties) {
				value = RecursiveDeserialize(type);
			}
			else {
				var stringValue = reader.ReadString();
				value = ParseStringValue(typeData, stringValue);
			}

			return value;
		}
	}
}
