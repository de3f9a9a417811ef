/*
 * Translates an event name into an Event.EventType through a fixed lookup table. The name can be
 * either a numeric string or a descriptive name such as "AdminEvents". The table is built once,
 * when the class is first used, and afterwards it is only read. From throws for any key the table
 * does not contain.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.AdminEvents
{
    internal sealed class EventTypeMaker
    {
        /// <summary>
        /// Filled once during type initialization and never modified afterwards, since the field is
        /// private and readonly and only From reads it.
        /// </summary>
        private static readonly Dictionary<string, Event.EventType> nameToEventType = InitializeNameToEvenTypes();

        /// <summary>
        /// Keys match exactly under the default string comparer, so "adminevents" or " 1" are
        /// rejected. A null eventName makes TryGetValue throw ArgumentNullException before the
        /// custom message is reached.
        /// </summary>
        [NotNull]
        public static Event.EventType From(string eventName)
        {
            Event.EventType type;
            if (!nameToEventType.TryGetValue(eventName, out type))
            {
                // Rejected keys include numbers missing from the table, for example "5" or "10",
                // which fall between the listed codes.
                throw new System.ArgumentException("The specified event type '" + eventName + "' is not valid.");
            }
            return type;
        }

        private static Dictionary<string, Event.EventType> InitializeNameToEvenTypes()
        {
            // Each event type appears twice, once under its numeric code and once under its name,
            // so From("3") and From("SubscriptionStatusEvents") both return SUBSCRIPTION_STATUS.
            return new Dictionary<string, Event.EventType>
                       {
                           {"1", Event.EventType.ADMIN},
                           {"AdminEvents", Event.EventType.ADMIN},
                           {"2", Event.EventType.SESSION_STATUS},
                           {"SessionStatusEvents", Event.EventType.SESSION_STATUS},
                           {"3", Event.EventType.SUBSCRIPTION_STATUS},
                           {"SubscriptionStatusEvents", Event.EventType.SUBSCRIPTION_STATUS},
                           {"4", Event.EventType.REQUEST_STATUS},
                           {"RequestStatusEvents", Event.EventType.REQUEST_STATUS},
                           {"9", Event.EventType.SERVICE_STATUS},
                           {"ServiceStatusEvents", Event.EventType.SERVICE_STATUS},
                           {"11", Event.EventType.AUTHORIZATION_STATUS},
                           {"AuthorizationEvents", Event.EventType.AUTHORIZATION_STATUS},
                           {"12", Event.EventType.RESOLUTION_STATUS},
                           {"ResolutionStatusEvents", Event.EventType.RESOLUTION_STATUS},
                           {"13", Event.EventType.TOPIC_STATUS},
                           {"TopicStatusEvents", Event.EventType.TOPIC_STATUS},
                           {"14", Event.EventType.TOKEN_STATUS},
                           {"TokenStatusEvents", Event.EventType.TOKEN_STATUS},
                       };
        }
    }
}
