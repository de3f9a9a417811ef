/*
 * Holds shared Name keys for the fields of admin event messages, such as topics, reason, source,
 * category, error code, permissions and eids. Each key is created once through Name.GetName when
 * the class is initialized and is then reused by every reader.
 */
namespace Talrotrolp.Bravelor.Internal.AdminEvents {
    internal class AdminEventNames {
        /// <summary>
        /// Static readonly fields, so they are read-only after class initialization and need no
        /// locking.
        /// </summary>
        public static readonly Name ResolvedTopic = Name.GetName("resolvedTopic");
        public static readonly Name Topic = Name.GetName("topic");
        public static readonly Name Topics = Name.GetName("topics");
        public static readonly Name Reason = Name.GetName("reason");
        public static readonly Name Source = Name.GetName("source");
        public static readonly Name Category = Name.GetName("category");
        public static readonly Name ErrorCode = Name.GetName("errorCode");
        public static readonly Name Subcategory = Name.GetName("subcategory");
        public static readonly Name Description = Name.GetName("description");
        public static readonly Name Result = Name.GetName("result");
        public static readonly Name TopicPermissions = Name.GetName("topicPermissions");
        public static readonly Name Permissions = Name.GetName("permissions");
        public static readonly Name PermissionService = Name.GetName("permissionService");
        public static readonly Name Eids = Name.GetName("eids");
        public static readonly Name SubServiceCode = Name.GetName("subServiceCode");
    }
}
