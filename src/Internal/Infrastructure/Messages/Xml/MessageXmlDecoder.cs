/*
 * Turns an XML message into calls on a message formatter, using a schema element definition to
 * decide how each XML element is treated. Decode parses the text and passes the root's children to
 * FormatMessage. FormatMessage looks up each child by local name in its parent's schema type. It
 * then recurses for complex elements, hands a run of repeated elements to IterateArrayChildren, or
 * sets a value for simple elements. Each PushElement or AppendElement is followed by a PopElement
 * once its nested content is done, so the formatter's current element follows the XML nesting.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Test;
using Talrotrolp.Bravelor.Test;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Xml
{
    /// <summary>
    /// Decodes API client input xml message.
    /// </summary>
    internal class MessageXmlDecoder : IMessageXmlDecoder
    {
        public MessageXmlDecoder(
            [NotNull] IMessageFormatter messageFormatter,
            [NotNull] SchemaElementDefinitionImpl messageSchema)
        {
            Precondition.ParameterNotNull(messageFormatter, "messageFormatter");
            Precondition.ParameterNotNull(messageSchema, "messageSchema");

            this.messageFormatter = messageFormatter;
            this.messageSchema = messageSchema;
        }

        public void Decode([NotNull] string xml)
        {
            // PreserveWhitespace keeps leading and trailing whitespace in element text, so simple
            // values reach the formatter exactly as written.
            XDocument input = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);

            XElement inputSchemaRoot = input.Root;
            if (inputSchemaRoot == null)
            {
                throw new System.ArgumentException("Root element not found.");
            }

            // The root's own name is not checked; only its children are matched against the type
            // of messageSchema.
            FormatMessage(inputSchemaRoot, messageSchema);
        }

        private void FormatMessage(
            [NotNull] XElement xmlElement,
            [NotNull] SchemaElementDefinitionImpl elementDefinition)
        {
            Precondition.ParameterNotNull(xmlElement, "xmlElement");
            Precondition.ParameterNotNull(elementDefinition, "elementDefinition");

            var inputElements = xmlElement.Elements().ToList();
            SchemaTypeDefinition elementType = elementDefinition.TypeDefinition;
            for (int i = 0; i < inputElements.Count; i++)
            {
                XElement xmlMessageElement = inputElements[i];
                var elementName = xmlMessageElement.Name.LocalName;
                SchemaElementDefinitionImpl currElementDefinition =
                    Guard.CastToInternal<SchemaElementDefinitionImpl>(
                        elementType.GetElementDefinition(elementName),
                        "The specified schema is not valid.");
                SchemaTypeDefinitionImpl currTypeDefinition =
                    Guard.CastToInternal<SchemaTypeDefinitionImpl>(
                        currElementDefinition.TypeDefinition,
                        "The specified schema is not valid.");

                // A choice element must contain exactly one child element; for example, two
                // children yield "2 choices are found, exactly one choice is expected!".
                if (currTypeDefinition.IsChoiceType)
                {
                    int numChildElements =
                            xmlMessageElement.Elements().Count();
                    if (numChildElements != 1)
                    {
                        throw new System.ArgumentException(
                            String.Format("{0} choices are found, ",
                                          numChildElements) +
                            "exactly one choice is expected!");
                    }
                }

                Name name = Name.FindName(elementName);
                // Array handling is tested before the complex-type branch, so an element allowed
                // to repeat goes through IterateArrayChildren even when its type is complex.
                var isArrayElement = currElementDefinition.realMaxValues() > 1;
                var hasChildElement = currTypeDefinition.IsComplexType;

                if (isArrayElement)
                {
                    // An array element.
                    messageFormatter.PushElement(name);

                    // Returns the index of the last element in the run, so the loop's i++ lands on
                    // the next sibling. For children a, a, a, b with a repeating, i goes from 0 to
                    // 2, and then 3 handles b.
                    i = IterateArrayChildren(
                            xmlElement, currElementDefinition, i);

                    messageFormatter.PopElement();
                }
                else if (hasChildElement)
                {
                    // A complex type element.
                    messageFormatter.PushElement(name);

                    FormatMessage(xmlMessageElement, currElementDefinition);

                    messageFormatter.PopElement();
                }
                else
                {
                    // A simple type element.
                    var value = xmlMessageElement.Value;
                    if (currTypeDefinition.Datatype == Schema.Datatype.BYTEARRAY)
                    {
                        // Byte-array elements are given as hex text and converted before being
                        // set; all other simple types are passed as the raw string.
                        var bytes = TypeConversionUtil.ConvertHexStringToBytearray(value);
                        messageFormatter.SetElement(name, bytes);
                    }
                    else
                    {
                        messageFormatter.SetElement(name, value);
                    }
                }
            }
        }

        private int IterateArrayChildren(
            [NotNull] XElement xmlElement,
            [NotNull] SchemaElementDefinitionImpl childElementDefinition,
            int startIndex)
        {
            Precondition.ParameterNotNull(xmlElement, "xmlElement");
            Precondition.ParameterNotNull(childElementDefinition, "childElementDefinition");


            var inputElements = xmlElement.Elements().ToList();
            int childIndex = startIndex;
            for (; childIndex < inputElements.Count; childIndex++)
            {
                XElement xmlMessageElement = inputElements[childIndex];
                // Only the local name is compared, so the run ends at the first sibling with a
                // different name.
                if (childElementDefinition.Name.ToString() != xmlMessageElement.Name.LocalName)
                {
                    // Decrement child index, to prevent missing
                    // an element by caller iteration.
                    return childIndex - 1;
                }

                if (childElementDefinition.TypeDefinition.IsComplexType)
                {
                    // A complex type element.
                    messageFormatter.AppendElement();
                    FormatMessage(xmlMessageElement, childElementDefinition);
                    messageFormatter.PopElement();
                }
                else
                {
                    // A simple type element.
                    var value = xmlMessageElement.Value;
                    // Array items of simple type are appended as the raw element text.
                    messageFormatter.AppendValue(value);
                }
            }

            // Reached when the run lasts to the last child: returning Count makes the caller's i++
            // go past the end, which ends its loop.
            return childIndex;
        }

        private readonly IMessageFormatter messageFormatter;
        private readonly SchemaElementDefinitionImpl messageSchema;
    }
}
