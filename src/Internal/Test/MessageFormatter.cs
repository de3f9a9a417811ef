/*
 * Forwards formatter calls onto an IPublishMessageInfo: SetElement overloads write named fields,
 * PushElement and PopElement move into and out of nested elements, AppendValue and AppendElement
 * add entries, and FormatMessageXml runs XML through a decoder that calls back into this same
 * formatter. Reference-typed values are null-checked before forwarding, and a null field is
 * written only through SetElementNull. The decoder factory is optional in the constructor, but
 * FormatMessageXml needs it for any non-blank input.
 */
using System;
using Talrotrolp.Bravelor.Internal.Events;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Test;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Test {

    internal class MessageFormatter : IMessageFormatter {
        private readonly IPublishMessageInfo message;
        private readonly IXmlDecoderFactory decoderFactory;
        /// <summary>
        /// Passed where a parameter name is expected, so the null-check error points callers to
        /// SetElementNull.
        /// </summary>
        private static readonly String NullValueMessage = "This method does not support setting null " + "values, use SetElementNull instead.";

        public MessageFormatter([NotNull]IPublishMessageInfo message, IXmlDecoderFactory xmlDecoderFactory = null) {
            Precondition.ParameterNotNull(message, "message");

            this.message = message;
            this.decoderFactory = xmlDecoderFactory;
        }

        /// <summary>
        /// Reads the depth of the underlying message; only a depth above 1 counts as formatting.
        /// </summary>
        public bool IsFormatting {
            [Pure]
            get { return this.message.Depth > 1; }
        }

        /// <summary>
        /// Value-type overloads check only the name, since the value cannot be null.
        /// </summary>
        public void SetElement(Name name, bool value) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, char value) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, int value) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, long value) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, float value) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, double value) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, Datetime value) {
            Guard.ParameterNotNull(name, "name");
            // Reference-typed values are rejected when null; storing null goes through
            // SetElementNull instead.
            Guard.ParameterNotNull(value, NullValueMessage);

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, String value) {
            Guard.ParameterNotNull(name, "name");
            Guard.ParameterNotNull(value, NullValueMessage);

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, Byte[] value) {
            Guard.ParameterNotNull(name, "name");
            Guard.ParameterNotNull(value, NullValueMessage);

            this.message.SetValue(name, value);
        }

        public void SetElement(Name name, Name value) {
            Guard.ParameterNotNull(name, "name");
            Guard.ParameterNotNull(value, NullValueMessage);

            this.message.SetValue(name, value);
        }

        public void SetElementNull(Name name) {
            Guard.ParameterNotNull(name, "name");

            this.message.SetValueNull(name);
        }

        public void PushElement(Name name) {
            Guard.ParameterNotNull(name, "name");

            this.message.PushElement(name);
        }

        /// <summary>
        /// No check here; matching each pop with an earlier push is left to the underlying message.
        /// </summary>
        public void PopElement() {
            this.message.PopElement();
        }

        public void AppendValue(bool value) {
            this.message.AppendValue(value);
        }

        public void AppendValue(char value) {
            this.message.AppendValue(value);
        }

        public void AppendValue(int value) {
            this.message.AppendValue(value);
        }

        public void AppendValue(long value) {
            this.message.AppendValue(value);
        }

        public void AppendValue(float value) {
            this.message.AppendValue(value);
        }

        public void AppendValue(double value) {
            this.message.AppendValue(value);
        }

        public void AppendValue(Datetime value) {
            // Appended reference values are null-checked under the plain name "value", unlike the
            // SetElement overloads.
            Guard.ParameterNotNull(value, "value");
            this.message.AppendValue(value);
        }

        public void AppendValue(String value) {
            Guard.ParameterNotNull(value, "value");
            this.message.AppendValue(value);
        }

        public void AppendValue(Name value) {
            Guard.ParameterNotNull(value, "value");
            this.message.AppendValue(value);
        }

        public void AppendElement() {
            this.message.AppendElement();
        }

        public void FormatMessageXml([CanBeNull] String xmlMessage) {
            // Null, empty or whitespace-only XML leaves the message unchanged and never touches
            // the decoder factory.
            if (String.IsNullOrWhiteSpace(xmlMessage)) {
                return;
            }

            // Requires a factory from the constructor; the decoder gets this formatter plus the
            // schema of the message's field, so decoded values arrive through the methods above.
            IMessageXmlDecoder decoder = this.decoderFactory.Create(this, this.message.Field.definitionImpl());
            decoder.Decode(xmlMessage);
        }

        public override string ToString() {
            // The doubled braces are escapes, giving text such as "MessageFormatter {message}".
            return String.Format("{0} {{{1}}}", nameof(MessageFormatter), this.message);
        }
    }
}
