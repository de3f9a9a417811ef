/*
 * Wraps one ElementImpl whose type is a sequence or choice and lets each named sub-element be set
 * at most once. Both public methods look up the name's schema definition, reject an id already
 * recorded, then either run a caller's setter or create the sub-element, and record the id.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events
{
    internal class ElementImplInfo
    {
        public ElementImplInfo(ElementImpl element)
        {
            Precondition.ParameterNotNull(element, nameof(element));

            Element = element;
        }

        public ElementImpl Element { get; }

        public ElementImpl AddSubElementIfAbsent(Name name)
        {
            var definition = GetSchemaDefinitionForComplexType(name);

            ThrowIfValueHasBeenSet(definition);

            // Here the id is recorded before the sub-element is created.
            MarkSubElementSet(definition);

            return Element.elementImpl(name);
        }

        public void SetElementIfAbsent(Name name, Action<ElementImpl> typeSpecificSetter)
        {
            var definition = GetSchemaDefinitionForComplexType(name);

            ThrowIfValueHasBeenSet(definition);

            typeSpecificSetter(Element);

            // The id is recorded only after the setter returns, so a setter that throws leaves the
            // name free for another try.
            MarkSubElementSet(definition);
        }

        private SchemaElementDefinitionImpl GetSchemaDefinitionForComplexType(Name name)
        {
            var typeDefinition = Element.typeImpl();
            // A null type or a simple type cannot hold named sub-elements, so both public methods
            // throw NotSupportedException before any bookkeeping.
            if (typeDefinition == null || !typeDefinition.IsComplexType)
            {
                throw new NotSupportedException("Not a sequence or choice type.");
            }

            return typeDefinition.findDefinitionByName(name);
        }

        private void ThrowIfValueHasBeenSet(SchemaElementDefinitionImpl definition)
        {
            if (currSubElementIds.Contains(definition.ID()))
            {
                throw new InvalidOperationException(
                    $"Element '{definition.Name}' already set in the current Element.");
            }
        }

        private void MarkSubElementSet(SchemaElementDefinitionImpl definition)
        {
            currSubElementIds.Add(definition.ID());
        }

        /// <summary>
        /// Schema definition ids already set on this element; nothing ever clears it.
        /// </summary>
        private readonly HashSet<int> currSubElementIds = new HashSet<int>();
    }
}
