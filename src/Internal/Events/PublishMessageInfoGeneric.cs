/*
 * Builds a message tree through a stack of ElementImplInfo. The bottom of the stack is the root
 * and the top is the element being written. PushElement descends into a named sub-element,
 * creating it if needed. AppendElement adds a new entry to the current element and descends into
 * it. PopElement returns to the parent. Each AppendValue overload writes to the top element.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal class PublishMessageInfoGeneric : AbstractPublishMessageInfo {
        /// <summary>
        /// Initial stack capacity only; the stack grows past 8 levels.
        /// </summary>
        private const int StackBufNumElements = 8;
        private readonly Stack<ElementImplInfo> elementStack = new Stack<ElementImplInfo>(StackBufNumElements);
        private readonly ElementImpl rootElement;

        /// <summary>
        /// Default header: tick id 0, no sequence number, no topic and default flags.
        /// </summary>
        public PublishMessageInfoGeneric([NotNull] ElementImpl rootElement)
            : this(rootElement, new PublishMessageInfoHeader()) {
        }

        public PublishMessageInfoGeneric([NotNull] ElementImpl rootElement, int tickId, int? sequenceNumber,
            TopicImpl topic,
            PublishMessageInfoExtended2Flags extended2Flags, [CanBeNull] CorrelationID correlationId = null)
            : this(rootElement, new PublishMessageInfoHeader(tickId, sequenceNumber, topic, extended2Flags,
                correlationId)) {
        }

        private PublishMessageInfoGeneric([NotNull] ElementImpl rootElement, [NotNull] PublishMessageInfoHeader header)
            : base(header) {
            Precondition.ParameterNotNull(rootElement, nameof(rootElement));
            this.rootElement = rootElement;
            // The root is pushed first, so Depth starts at 1 and Peek always has an element.
            elementStack.Push(new ElementImplInfo(rootElement));
        }

        public override ElementImpl Field => rootElement;

        /// <summary>
        /// Example: after PushElement(a) then AppendElement, Depth is 3; one PopElement brings it
        /// back to 2.
        /// </summary>
        public override int Depth => elementStack.Count;

        public override bool IsValid => true;

        protected override ElementImplInfo LastElementImplInfo => elementStack.Peek();

        [NotNull]
        public override void PushElement([NotNull] Name name) {
            // An existing sub-element of that name is reused, so pushing the same name twice at
            // one level reaches the same element.
            var element = LastElementImplInfo.AddSubElementIfAbsent(name);
            elementStack.Push(new ElementImplInfo(element));
        }

        public override void PopElement() {
            // A count below 2 means only the root is left; the root is never popped.
            if (elementStack.Count < 2) throw new System.InvalidOperationException("Empty element stack");
            elementStack.Pop();
        }

        [NotNull]
        public override void AppendValue(bool value) {
            // Writes to the element on top of the stack, not necessarily the root.
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(char value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(int value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(long value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(float value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(double value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(Datetime value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(string value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendValue(Name value) {
            LastElementImplInfo.Element.AppendValue(value);
        }

        [NotNull]
        public override void AppendElement() {
            // Leaves the new entry on top; call PopElement to go back to its parent before writing
            // siblings.
            var element = (ElementImpl) LastElementImplInfo.Element.AppendElement();
            elementStack.Push(new ElementImplInfo(element));
        }

        public override string ToString() {
            // Always renders the whole tree from the root, whatever element is current.
            return rootElement.ToString();
        }
    }
}
