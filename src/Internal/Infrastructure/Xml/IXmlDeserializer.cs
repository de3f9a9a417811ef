/*
 * Turns an XML string into a T; T must have a public parameterless constructor.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Xml
{
  internal interface IXmlDeserializer
  {
    T Deserialize<T>(string xml) where T : new();
  }
}
