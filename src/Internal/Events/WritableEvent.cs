/*
 * Base for events that are filled before publishing. It holds the service, the event type and the
 * message infos in the order they were added. Subclasses implement the append methods and register
 * each result through AddMessage; the default iterator reads a snapshot of that list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Interfaces;
using Talrotrolp.Bravelor.Internal.ServiceImplementation;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Talrotrolp.Bravelor.Internal.Events {
    internal abstract class WritableEvent : EventImpl {
        private readonly List<IPublishMessageInfo> messages = new List<IPublishMessageInfo>();

        /// <summary>
        /// Service may be null; WritableGenericEvent passes null.
        /// </summary>
        protected WritableEvent(ServiceImpl service, Event.EventType eventType) {
            Service = service;
            Type = eventType;
        }

        public override Event.EventType Type { get; }

        /// <summary>
        /// Always true here; OutResponseEventImpl overrides it.
        /// </summary>
        public override bool IsValid => true;

        public ServiceImpl Service { get; }

        public int MessageCount => messages.Count;

        /// <summary>
        /// Returns a copy, so changes to it do not reach the event.
        /// </summary>
        public List<IPublishMessageInfo> Messages => new List<IPublishMessageInfo>(messages);

        public void AddMessage(IPublishMessageInfo message) {
            messages.Add(message);
        }

        [NotNull]
        public abstract IPublishMessageInfo AppendMessage([NotNull] TopicImpl topic, [NotNull] Name messageType, int? sequenceNumber = null);

        [NotNull]
        public abstract IPublishMessageInfo AppendRecapMessage([NotNull] TopicImpl topic, [CanBeNull] CorrelationID correlationId,
            RecapSubType recapSubType, [NotNull] Name name, int? sequenceNumber = null);

        [NotNull]
        public abstract IPublishMessageInfo SetResponseMessage(Name responseType);

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        internal override IMessageIterator iterator() {
            return new WritableEventIterator(Messages, Service);
        }
    }
}
