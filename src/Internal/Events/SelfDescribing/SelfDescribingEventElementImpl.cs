/*
 * Builds a read-only composite element from a self-describing tick payload. The constructor walks
 * the field iterator once and resolves each field id against the schema type through typeImpl().
 * It keeps one SelfDescribingEventFieldElementImpl per id, in order of first arrival. Ids the
 * schema lacks are logged at debug level and skipped. A repeated id replaces the earlier entry in
 * place, so the last occurrence wins but keeps the first position. Lookups by schema definition
 * use a linear scan by field id, printing recurses into the children, mutators throw, and cloning
 * and equality go by identity.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events.SelfDescribing
{
    /// <summary>
    /// An impl <see cref="IElement"/> that represents the payload of a tick. The
    /// payload is first wrapped into the <see cref="ByteBuffer"/> object so then
    /// it can be iterated over fields and readers can retrieve the values of
    /// iterated fields and set it into <see cref="SelfDescribingEventFieldElementImpl"/>
    /// </summary>
    internal class SelfDescribingEventElementImpl : ElementImpl
    {
        /// <summary>
        /// Only the starting capacity of the list; payloads with more fields simply grow it.
        /// </summary>
        private const int ExpectedNumFields = 10; //initial field capacity for the list
        private static readonly Logger Logger = LoggerCreator.CreateUnscoped(nameof(SelfDescribingEventElementImpl));
        /// <summary>
        /// Holds one child per distinct field id; it is filled only by ParseFields during
        /// construction and read by position or by id afterwards.
        /// </summary>
        private readonly List<SelfDescribingEventFieldElementImpl> fields = new List<SelfDescribingEventFieldElementImpl>(ExpectedNumFields);

        /// <summary>
        /// Parsing is eager, so each field is located once here and later getters only index into
        /// the list.
        /// </summary>
        public SelfDescribingEventElementImpl(SchemaElementDefinitionImpl elementDefinition, SelfDescribingTickFieldIterator fieldIterator, ByteBuffer payload)
            : base(true, elementDefinition)
        {
            Precondition.ParameterNotNull(elementDefinition, nameof(elementDefinition));

            ParseFields(fieldIterator, payload);
        }

        /// <summary>
        /// Never null: a payload with no known fields still yields an element, with zero children.
        /// </summary>
        public override bool IsNull => false;

        public override int NumElements => fields.Count;

        public override bool IsComposite => true;

        /// <summary>
        /// Both mutators, SetNull and Reset, throw because the element is read-only.
        /// </summary>
        public override void SetNull()
        {
            throw new NotSupportedException("read only element");
        }

        public override bool IsEqualTo(Constant constant, int index)
        {
            return false; //composite
        }

        /// <summary>
        /// A composite holds no constants to look up, so this always throws NotFoundException.
        /// </summary>
        public override Constant FindConstant(ConstantsList constantsList, int index)
        {
            throw new NotFoundException("the element is a flat sequence type");
        }

        /// <summary>
        /// Returns the same instance rather than a copy, which matches Equals being reference
        /// identity.
        /// </summary>
        public override object Clone()
        {
            return this;
        }

        /// <summary>
        /// Identity equality: two elements parsed from the same payload are still not equal.
        /// </summary>
        public override bool Equals(object element)
        {
            return ReferenceEquals(this, element);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override void Reset()
        {
            throw new NotSupportedException("read only element");
        }

        /// <summary>
        /// Position indexes the parsed list in arrival order, not the schema definitions;
        /// out-of-range positions throw from the list indexer.
        /// </summary>
        public override ElementImpl elementImplAt(int position)
        {
            return fields[position];
        }

        /// <summary>
        /// Maps a schema definition index to the field this payload carries by matching the
        /// definition's ID against FieldId. It returns null, without creating anything, when the
        /// field was absent.
        /// </summary>
        protected internal override ElementImpl elementImplWithoutCreating(int elementDefIndex)
        {
            var elementDef = (SchemaElementDefinitionImpl)typeImpl().GetElementDefinition(elementDefIndex);
            var index = FindFieldIndexById(elementDef.ID());
            if (index < 0)
            {
                return null;
            }

            return fields[index];
        }

        protected internal override void printProxy(ProxyWriter writer)
        {
            Precondition.ParameterNotNull(writer, nameof(writer));

            // Writes "Name = {", then each child at the next indent level, then "}" at this level;
            // IsNull is always false here, so the braces are always printed.
            writer.indent();
            writer.TextWriter.Write(Name.ToString());
            writer.TextWriter.Write(" = ");

            if (!IsNull)
            {
                writer.TextWriter.Write('{');
                writer.nextLevel();
                foreach (var field in fields)
                {
                    field.printProxy(writer);
                }

                writer.prevLevel();
                writer.indent();
                writer.TextWriter.Write('}');
            }
            writer.newLine();
        }

        private void ParseFields(SelfDescribingTickFieldIterator fieldIterator, ByteBuffer payload)
        {
            Precondition.ParameterNotNull(fieldIterator, nameof(fieldIterator));
            Precondition.ParameterNotNull(payload, nameof(payload));

            // One read-only view is shared by every child, and each child keeps its own start
            // offset into it.
            var readOnlyPayload = new ReadOnlyBuffer(payload);
            // The iterator is advanced at the end of every pass, including after a skipped field,
            // so an unknown id does not stall the loop.
            while (fieldIterator.IsValid)
            {
                var header = fieldIterator.FieldHeader;
                var fieldId = header.fieldId();
                try
                {
                    // Throws NotFoundException when the schema type has no definition with this
                    // id; the catch below turns that into a skipped field.
                    var schemaFieldDefinition = typeImpl().findDefinitionByID(fieldId);
                    var fieldStartPosition = fieldIterator.CurrFieldStartPosition;
                    var fieldElementImpl = new SelfDescribingEventFieldElementImpl(schemaFieldDefinition, readOnlyPayload, header, fieldStartPosition);
                    // Example: ids 3, 7, 3 arrive; the list ends as [3 (second copy), 7].
                    var existingIndex = FindFieldIndexById(fieldId);
                    if (existingIndex < 0)
                    {
                        fields.Add(fieldElementImpl);
                    }
                    else
                    {
                        fields[existingIndex] = fieldElementImpl;
                    }
                }
                catch (NotFoundException e)
                {
                    // Logged at debug level only; parsing continues with the next field.
                    Logger.Debug("Schema definition for '{0}' does not contain field id: {1}", typeImpl().Name, fieldId, e);
                }
                fieldIterator.GetNext();
            }
        }

        /// <summary>
        /// Linear scan that returns -1 when the id is absent; both callers test for index &lt; 0.
        /// </summary>
        private int FindFieldIndexById(int fieldId)
        {
            for (var i = 0; i < fields.Count; i++)
            {
                if (fields[i].FieldId == fieldId)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
