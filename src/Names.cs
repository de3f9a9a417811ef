/*
 * The names of admin and status messages, built once when the class is first used, so that each
 * field holds the interned Name of its spelling.
 */
namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// The names of the admin and status messages the library delivers, for comparing with
    /// <see cref="Message.MessageType"/>. Each Name is spelled as its field.
    /// </summary>
    public static class Names
    {
        /// <summary>
        /// GetName interns, so Name.GetName("PermissionResponse") anywhere returns this same
        /// instance. A Name made with the constructor and the same string also compares equal, by
        /// ordinal string.
        /// </summary>
        public static readonly Name PermissionResponse = Name.GetName("PermissionResponse");
        public static readonly Name RequestFailure = Name.GetName("RequestFailure");
        public static readonly Name RequestTemplateTerminated = Name.GetName("RequestTemplateTerminated");
        public static readonly Name ServiceDeregistered = Name.GetName("ServiceDeregistered");
        public static readonly Name ServiceOpenFailure = Name.GetName("ServiceOpenFailure");
        public static readonly Name ServiceOpened = Name.GetName("ServiceOpened");
        public static readonly Name ServiceRegisterFailure = Name.GetName("ServiceRegisterFailure");
        public static readonly Name ServiceRegistered = Name.GetName("ServiceRegistered");
        /// <summary>
        /// These entries are compared with MessageType the same way. Comparison is ordinal, so a
        /// type spelled differently, even only in case, is not equal.
        /// </summary>
        public static readonly Name SessionConnectionDown = Name.GetName("SessionConnectionDown");
        public static readonly Name SessionConnectionUp = Name.GetName("SessionConnectionUp");
        public static readonly Name SessionTerminated = Name.GetName("SessionTerminated");
        public static readonly Name SlowConsumerWarning = Name.GetName("SlowConsumerWarning");
        public static readonly Name SlowConsumerWarningCleared = Name.GetName("SlowConsumerWarningCleared");
        public static readonly Name SubscriptionFailure = Name.GetName("SubscriptionFailure");
        public static readonly Name SubscriptionStreamsActivated = Name.GetName("SubscriptionStreamsActivated");
        public static readonly Name SubscriptionStreamsDeactivated = Name.GetName("SubscriptionStreamsDeactivated");
        public static readonly Name SubscriptionTerminated = Name.GetName("SubscriptionTerminated");
        /// <summary>
        /// TopicList.Add accepts a message only when its root element name equals this field.
        /// </summary>
        public static readonly Name TopicSubscribed = Name.GetName("TopicSubscribed");
    }
}
