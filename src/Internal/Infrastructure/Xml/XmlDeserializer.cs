/*
 * Builds an object graph from an XML string using reflection. The root element must carry T's name
 * or its XmlName. Each public instance property is then matched to child elements of the same
 * name. Primitive-like values are converted from text, IList<T> properties receive a new List<T>,
 * other IList<> implementers are constructed directly, and everything else recurses as a nested
 * object. Any failure along the way reaches the caller as an XmlDeserializationException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Xml
{
    /// <summary>
    /// An implementation of the <see cref="IXmlDeserializer"/>, this GENERATES an abject from supplied xml.
    /// </summary>
    internal class XmlDeserializer : IXmlDeserializer
    {
        /// <summary>
        /// Creates an instance of Type <typeparamref name="T"/> and populates the properties etc from xml if passed.
        /// </summary>
        /// <typeparam name="T">The Type of object that will be generated.</typeparam>
        /// <param name="xml">The xml string representation of Type <typeparamref name="T"/>.</param>
        /// <returns>Type <typeparamref name="T"/> with properties and their values as defined by the supplied xml.</returns>
        public T Deserialize<T>(string xml)
            where T : new()
        {
            T generatedObject;
            var type = typeof(T);

            // Parse errors, a missing root, conversion errors and reflection errors are all caught
            // here, so callers only ever see the wrapping exception.
            try
            {
                var theObjectAsXml = XDocument.Parse(xml);

                var xmlName = GetXmlName(type);
                // The plain string name has no XML namespace, so this only matches an unqualified
                // root element carrying that local name.
                var xRootElement = theObjectAsXml.Element(xmlName);
                if (xRootElement == null)
                {
                    throw new ArgumentException("Top element of name \'" + xmlName + "\' not found.");
                }

                // The root always takes the complex-object path. T's new() constraint matches the
                // Activator.CreateInstance call made there.
                generatedObject = (T)GenerateComplexObject(type, xRootElement);
            }
            catch (Exception ex)
            {
                // The message includes the target type name and the full input XML, with the
                // original error kept as the inner exception.
                throw new XmlDeserializationException("Failed to deserialize XML into object of type '" + type.Name + "' from XML: " + xml + ".", ex);
            }

            return generatedObject;
        }

        /// <summary>
        /// Attempts to instantiate an instance of a passed in type.
        /// </summary>
        /// <param name="type">The type that the RESULT object should[must] be.</param>
        /// <param name="xRootElement"></param>
        /// <returns>The result object is ultimately [should be] of Type <paramref name="type"/>.</returns>
        private static object GenerateType(Type type, XElement xRootElement)
        {
            Precondition.ParameterNotNull(type, nameof(type));
            Precondition.ParameterNotNull(xRootElement, nameof(xRootElement));

            object result;
            // List items come through here, so a list of ints is converted from each element's
            // text, while a list of objects recurses.
            if (IsPrimitive(type))
            {
                result = GeneratePrimitiveValue(type, xRootElement);
            }
            else
            {
                result = GenerateComplexObject(type, xRootElement);
            }

            return result;
        }

        private static object GenerateComplexObject(Type type, XContainer xRootElement)
        {
            Precondition.ParameterNotNull(type, nameof(type));
            Precondition.ParameterNotNull(xRootElement, nameof(xRootElement));

            // Needs a public parameterless constructor on type; otherwise Activator throws, and
            // the error is wrapped further up.
            object theObject = Activator.CreateInstance(type);
            // Only public instance properties are considered, and inherited ones are included.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in properties)
            {
                if (ShouldIgnore(property))
                {
                    continue;
                }

                var propertyType = property.PropertyType;
                var propertyName = GetXmlName(property);
                // Only direct children with that exact name match. Repeated siblings are gathered
                // so that list properties can take all of them.
                var xElements = xRootElement.Elements(propertyName).ToList();
                // A missing element leaves the property at whatever value the constructor set.
                if (xElements.Count == 0)
                {
                    continue;
                }

                if (IsPrimitive(propertyType))
                {
                    // Single() throws if two matching elements exist for a scalar property, for
                    // example two Count elements for an int Count.
                    object value = GeneratePrimitiveValue(propertyType, xElements.Single());
                    SetPropertyValueOnObject(theObject, value, property);
                }
                else if (IsGenericIList(propertyType))
                {
                    // Items are the repeated property elements themselves, not children of a
                    // wrapper element. For example, an IList<int> Ids property with the children
                    // <Ids>1</Ids><Ids>2</Ids> becomes a List<int> holding 1 and 2. The list is
                    // assigned first and then filled, and the property sees the items because it
                    // holds the same instance.
                    var newList = CreateGenericListInstance(propertyType);
                    property.SetValue(theObject, value: newList);
                    CreateAndPopulateList(newList, propertyType, xElements);
                }
                else if (ExtendsGenericIList(propertyType))
                {
                    // A concrete type that implements IList<> is built with its own parameterless
                    // constructor and filled the same way.
                    var newList = Activator.CreateInstance(propertyType);
                    property.SetValue(theObject, value: newList);
                    CreateAndPopulateList(newList, propertyType, xElements);
                }
                else
                {
                    var value = GenerateComplexObject(propertyType, xElements.Single());
                    property.SetValue(theObject, value: value);
                }
            }

            return theObject;
        }

        private static void SetPropertyValueOnObject(object target, object value, PropertyInfo property)
        {
            Precondition.ParameterNotNull(target, nameof(target));
            Precondition.ParameterNotNull(property, nameof(property));

            // With no arguments, GetAccessors returns public accessors only. The setter is
            // recognised as the accessor that returns void, and the getter is skipped.
            var propAccessors = property.GetAccessors();
            if (propAccessors.Length == 0)
            {
                throw new NotSupportedException("Can't set value on property with no public setter for property with name \'" + property.Name + "\' on class " + $"'{property.DeclaringType}'.");
            }

            foreach (var accessor in propAccessors)
            {
                if (accessor.ReturnType != typeof(void))
                {
                    continue;
                }

                accessor.Invoke(target, new[] { value });
            }
        }

        private static void CreateAndPopulateList(object newList, Type propertyType, IList<XElement> xElements)
        {
            Precondition.ParameterNotNull(newList, nameof(newList));
            Precondition.ParameterNotNull(propertyType, nameof(propertyType));
            Precondition.ParameterNotNull(xElements, nameof(xElements));

            // The element type is taken from the property type's single generic argument; Single()
            // throws unless there is exactly one.
            var genericArgument = propertyType.GetGenericArguments().Single();
            foreach (var xmlChildElement in xElements)
            {
                var deserialized = GenerateType(genericArgument, xmlChildElement);
                AddToList(newList, deserialized);
            }
        }

        private static string GetXmlName(MemberInfo memberInfo)
        {
            Precondition.ParameterNotNull(memberInfo, nameof(memberInfo));

            // Works for both Type and PropertyInfo, since both are MemberInfo. Without the
            // attribute, the member's own name is used unchanged.
            var overrideAttribute = (XmlName)Attribute.GetCustomAttribute(memberInfo,
                                                            typeof(XmlName));
            var name = overrideAttribute == null ? memberInfo.Name : overrideAttribute.Name;

            return name;
        }

        private static bool ShouldIgnore(MemberInfo property)
        {
            Precondition.ParameterNotNull(property, nameof(property));

            var hasIgnoreAttribute = Attribute.IsDefined(property, typeof(XmlIgnoreProperty));

            return hasIgnoreAttribute;
        }

        private static object GeneratePrimitiveValue(Type type, XElement xRootElement)
        {
            Precondition.ParameterNotNull(type, nameof(type));
            Precondition.ParameterNotNull(xRootElement, nameof(xRootElement));

            // XElement.Value joins all descendant text, so an element that has child elements
            // yields their combined text.
            var stringValue = xRootElement.Value;

            // Empty text is accepted only for string targets. An empty <Count/> bound to an int,
            // or to an int?, throws here.
            if ((string.IsNullOrEmpty(stringValue))
                && (type != typeof(string)))
            {
                throw new NotSupportedException(string.Format("Unable to convert empty node '{0}' to '{1}'.", xRootElement.Name,
                                                              type.Name));
            }

            // TypeDescriptor supplies the converter for each kind that IsPrimitive admits,
            // including EnumConverter for enums and NullableConverter for Nullable<T>.
            var typeDescriptor = TypeDescriptor.GetConverter(type);
            // ConvertFromInvariantString uses the invariant culture, so decimal separators in the
            // XML must match it.
            var theObject = typeDescriptor.ConvertFromInvariantString(stringValue);

            return theObject;
        }

        private static void AddToList(object list, object value)
        {
            Precondition.ParameterNotNull(list, nameof(list));

            var type = list.GetType();
            // Looks up a public method named Add on the runtime type. If several public overloads
            // share that name, reflection throws AmbiguousMatchException rather than choosing one.
            var add = type.GetMethod("Add");
            if (add != null)
            {
                add.Invoke(list, new[] { value });
            }
            else
            {
                throw new NotSupportedException(String.Format("Unable to add element to list of type '{0}'.", type));
            }
        }

        private static bool IsPrimitive(Type type)
        {
            Precondition.ParameterNotNull(type, nameof(type));

            // Covers the CLR primitive types, string, decimal, DateTime, enums and every
            // Nullable<T>. Types such as Guid or DateTimeOffset take the complex-object path
            // instead.
            var isPrimitive = (typeof(string) == type) ||
                              (type.IsPrimitive) ||
                              (typeof(decimal) == type) ||
                              (typeof(DateTime) == type) ||
                              (type.IsEnum) ||
                              (Nullable.GetUnderlyingType(type) != null);

            return isPrimitive;
        }

        private static bool IsGenericIList(Type type)
        {
            Precondition.ParameterNotNull(type, nameof(type));

            // True only when the declared type is the IList<T> interface itself. A property
            // declared as List<T> fails this check and is caught by ExtendsGenericIList instead.
            var isGenericIList = (type.IsGenericType) &&
                                 (type.GetGenericTypeDefinition() == typeof(IList<>));

            return isGenericIList;
        }

        private static bool ExtendsGenericIList(Type type)
        {
            Precondition.ParameterNotNull(type, nameof(type));

            var extendsGenericIList = (from i in type.GetInterfaces()
                                       where i.IsGenericType
                                       where i.GetGenericTypeDefinition() == typeof(IList<>)
                                       select i).Any();

            return extendsGenericIList;
        }

        private static object CreateGenericListInstance(Type type)
        {
            Precondition.ParameterNotNull(type, nameof(type));

            var arguments = type.GetGenericArguments().Single();

            // Closes List<> over the element type, for example List<string> for IList<string>.
            var newList = Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments));

            return newList;
        }
    }
}
