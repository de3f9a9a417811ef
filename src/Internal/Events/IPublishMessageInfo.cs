/*
 * The writable state of one message being published. It exposes the target field, depth, topic,
 * correlation id, and recap and init-paint kinds. Values are filled through typed setters keyed by
 * Name, element pushes and pops, and appends. TickId and SequenceNumber are the only settable
 * properties.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;

namespace Talrotrolp.Bravelor.Internal.Events
{
    internal interface IPublishMessageInfo
    {
        ElementImpl Field { get; }
        int Depth { get; }
        bool IsValid { get; }
        int TickId { get; set; }
        CorrelationID CorrelationId { get; }
        int? SequenceNumber { get; set; }
        TopicImpl Topic { get; }
        RecapSubType RecapSubType { get; }
        InitPaintType InitPaintType { get; }

        void SetValue(Name name, bool value);

        void SetValue(Name name, char value);

        void SetValue(Name name, int value);

        void SetValue(Name name, long value);

        void SetValue(Name name, float value);

        void SetValue(Name name, double value);

        void SetValue(Name name, Datetime value);

        void SetValue(Name name, string value);

        void SetValue(Name name, byte[] value);

        void SetValue(Name name, Name value);

        void SetValueNull(Name name);

        void PushElement(Name name);

        void PopElement();

        /// <summary>
        /// AppendValue has no byte[] overload, unlike SetValue.
        /// </summary>
        void AppendValue(bool value);

        void AppendValue(char value);

        void AppendValue(int value);

        void AppendValue(long value);

        void AppendValue(float value);

        void AppendValue(double value);

        void AppendValue(Datetime value);

        void AppendValue(string value);

        void AppendValue(Name value);

        void AppendElement();

        /// <summary>
        /// AppendTick takes a SubscriptionDataMsgFormatter as its envelope formatter.
        /// </summary>
        void AppendTick(SubscriptionDataMsgFormatter envelopFormatter);
    }
}
