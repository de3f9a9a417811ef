using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Xml
{
    /// <summary>
    /// An attribute which can be added to a Property of a class for which deserialization will be attempted. The
    /// described property will be ignored during deserialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class XmlIgnoreProperty : Attribute
    {
    };
}
