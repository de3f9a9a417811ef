/*
 * Holds the state of one message being built for publishing and turns it into a tick event. Header
 * fields are read from and written through to the PublishMessageInfoHeader passed at construction.
 * Named values are written through SetValue into whichever element the subclass reports as
 * LastElementImplInfo, which allows each name only once. The subclass supplies element navigation,
 * array appends and the finished Field, and AppendTick hands that Field, with flags copied from
 * the header, to a SubscriptionDataMsgFormatter.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;

namespace Talrotrolp.Bravelor.Internal.Events
{
    internal abstract class AbstractPublishMessageInfo
        : IPublishMessageInfo
    {
        /// <returns>the header.</returns>
        public PublishMessageInfoHeader Header { get; }

        /// <summary>
        /// The header is kept by reference, not copied, so the TickId and SequenceNumber setters
        /// change the same object that AppendTick later reads.
        /// </summary>
        protected AbstractPublishMessageInfo(PublishMessageInfoHeader header)
        {
            Header = header;
        }
        #region Delegation to Header

        /// <returns>the tickId </returns>
        public int TickId
        {
            get { return Header.TickId; }
            // Writes go straight into the shared header, so a TickId set after construction is
            // what AppendTick sends.
            set { Header.TickId = value; }
        }

        /// <returns> the correlationId </returns>
        public CorrelationID CorrelationId => Header.CorrelationId;

        /// <returns>the sequenceNumber </returns>
        public int? SequenceNumber
        {
            get { return Header.SequenceNumber; }
            set { Header.SequenceNumber = value; }
        }

        /// <returns>the topic </returns>
        public TopicImpl Topic => Header.Topic;

        /// <returns> The method will return the recapSubType</returns>
        public RecapSubType RecapSubType => Header.ExtendedHeaderFlags.RecapSubType;

        /// <returns>the initPaintType </returns>
        public InitPaintType InitPaintType => Header.ExtendedHeaderFlags.InitPaintType;

        #endregion

        #region SetValue basic types

        public void SetValue(Name name, bool value)
        {
            // Every overload defers to LastElementImplInfo, which checks the schema and the
            // set-once rule before the lambda runs; a repeated name throws
            // InvalidOperationException and the setter is not called.
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, char value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, int value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, long value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, float value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, double value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, Datetime value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, string value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, byte[] value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValue(Name name, Name value)
        {
            LastElementImplInfo.SetElementIfAbsent(name, element => element.SetElement(name, value));
        }

        public void SetValueNull(Name name)
        {
            // The name is recorded as set before the sub-element is nulled, so a later SetValue or
            // SetValueNull with the same name throws.
            LastElementImplInfo.AddSubElementIfAbsent(name).SetNull();
        }

        #endregion

        #region Abstract methods/properties

        /// <summary>
        /// The element that AppendTick passes to the formatter as the event payload.
        /// </summary>
        public abstract ElementImpl Field { get; }
        public abstract void PushElement(Name name);
        public abstract void PopElement();
        public abstract int Depth { get; }

        public abstract void AppendValue(bool value);
        public abstract void AppendValue(char value);
        public abstract void AppendValue(int value);
        public abstract void AppendValue(long value);
        public abstract void AppendValue(float value);
        public abstract void AppendValue(double value);
        public abstract void AppendValue(Datetime value);
        public abstract void AppendValue(string value);
        public abstract void AppendValue(Name value);

        public abstract void AppendElement();

        public abstract bool IsValid { get; }

        /// <summary>
        /// Chooses which element the SetValue calls write into; its element must have a complex
        /// type, or those calls throw NotSupportedException.
        /// </summary>
        protected abstract ElementImplInfo LastElementImplInfo { get; }

        #endregion

        public void AppendTick(SubscriptionDataMsgFormatter formatter)
        {
            Precondition.ParameterNotNull(formatter, "formatter");

            // Fine even if Tick2 because we don't support includeStatusInfo
            var extendedHeaderFlags
                = new Infrastructure.Messages.SubscriptionDataEvents.SubscriptionDataEventHeaderExtended2();

            // A null sequence number leaves the extended header's sequence number unset.
            if (Header.SequenceNumber.HasValue)
            {
                extendedHeaderFlags.SetSequenceNumber(Header.SequenceNumber.Value);
            }

            // Recap and init-paint types are copied only when the header reports extra flags, and
            // in that case the data source id is set to 0.
            if (Header.ExtendedHeaderFlags.HasExtraFlags)
            {
                extendedHeaderFlags.RecapSubType = Header.ExtendedHeaderFlags.RecapSubType;
                extendedHeaderFlags.InitPaintType = Header.ExtendedHeaderFlags.InitPaintType;
                extendedHeaderFlags.SetDataSourceId(0);
            }

            // The event time comes from a static on PublishMessageInfoHeader rather than from this
            // instance's header.
            formatter.appendEvent(Header.SourceId, Header.StreamId,
                PublishMessageInfoHeader.EventTime, Header.TickId,
                extendedHeaderFlags, Field);
        }
    }
}
