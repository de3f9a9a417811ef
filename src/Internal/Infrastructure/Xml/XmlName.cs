using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Xml
{
    /// <summary>
    /// An attribute which can be added to a Class or a Property of a class for which deserialization will be attempted.
    /// When deserialization is being attempted by the <see cref="XmlDeserializer"/>, if this XmlName attribute is NOT supplied then
    /// the element name that will be accessed (for both classes and properties too) is the name of the Class[type] or Property[property info] without any "adjustments".
    /// If an XmlName attribute IS supplied (for either Class or Property) then that overrides the default name that will be used for either the classes or properties name in the xml element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    internal sealed class XmlName : Attribute
    {
        /// <summary>
        /// The name is used verbatim as the element name in place of the class or property name.
        /// For example, [XmlName("px")] on Price makes the deserializer read &lt;px&gt; children.
        /// Matching is case-sensitive.
        /// </summary>
        public XmlName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
