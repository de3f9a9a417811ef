/*
 * Publish message info for a flat schema. It holds a single root element and exposes no nesting or
 * value-appending through its own API. The header is built from the tick id, sequence number,
 * topic, extended flags and correlation id. Every structure-editing override throws
 * NotSupportedException, so writes have to go through whatever the base class does with
 * LastElementImplInfo.
 */
using System;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class PublishMessageInfoFlat : AbstractPublishMessageInfo {
        private readonly ElementImplInfo rootElement;

        public PublishMessageInfoFlat(int tickId, [NotNull] SchemaElementDefinitionImpl schema, int? sequenceNumber,
            TopicImpl topic, PublishMessageInfoExtended2Flags extendedHeaderFlags, [CanBeNull] CorrelationID correlationId = null)
            : base(new PublishMessageInfoHeader(tickId, sequenceNumber, topic, extendedHeaderFlags, correlationId)) {
            // Non-flat schemas are rejected before any element is created.
            if (!schema.typeImpl().IsFlat) throw new ArgumentException("Only flat schema is supported");
            var root = ElementImplFactory.createField(schema);
            rootElement = new ElementImplInfo(root);
        }

        public override ElementImpl Field => rootElement.Element;

        /// <summary>
        /// Fixed at 1 because nothing can be pushed.
        /// </summary>
        public override int Depth => 1;

        public override bool IsValid => true;

        /// <summary>
        /// Always the root, so base-class operations that act on the last element act on the root.
        /// </summary>
        protected override ElementImplInfo LastElementImplInfo => rootElement;

        [NotNull]
        public override void PushElement([NotNull] Name name) {
            throw new NotSupportedException("Invalid operation PushElement.");
        }

        public override void PopElement() {
            throw new NotSupportedException("Invalid operation PopElement.");
        }

        [NotNull]
        public override void AppendValue(bool value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(char value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(int value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(long value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(float value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(double value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(Datetime value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(string value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendValue(Name value) {
            throw new NotSupportedException("Invalid operation AppendValue.");
        }

        [NotNull]
        public override void AppendElement() {
            throw new NotSupportedException("Invalid operation AppendElement.");
        }

        public override string ToString() {
            // Renders the root element.
            return rootElement.ToString();
        }
    }
}
