using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;

namespace Talrotrolp.Bravelor.Internal
{

    //
    // Strongly typed topic string
    //
    // A topic string encodes not only the topic, but how the topic is relevant
    // (e.g. equity security of quote type TRADE_UPDATE)
    //
    // This module provides a set of building blocks for use in data structures such
    // as maps, that ensures the correct use of topic strings at compile time, as
    // well as a set of low level utility functions for common operations on topic strings.
    //
    // Because the BRAVELOR system has been built up over time, multiple equivalent
    // representations of a topic exist (live and legacy modes with optional
    // 'fully qualified' topics in legacy mode). This module also provides a way to
    // distingush between 'normalized' topics (fully qualified, live mode, where
    // transient information, such as filter options, has been stripped) so that the
    // topic string can be used directly to do lookups on internal data structures.
    //
    internal abstract class TopicString
    {
        /// <summary>
        /// Every subclass constructor assigns this, and a null topic is allowed; equality and
        /// hashing see only this string, so the subclass does not take part.
        /// </summary>
        protected string d_topic;

        public override string ToString()
        {
            return d_topic;
        }

        /// <summary>
        /// The hash uses the invariant string hash and stays in step with the ordinal comparison in
        /// Equals, so any two equal topics hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 7;
            hash = 97 * hash + (d_topic != null ? d_topic.GetHashCodeInvariant() : 0);
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            TopicString other = obj as TopicString;

            if (other == null)
            {
                return false;
            }

            // A Normalized and a FromUser holding the same text compare equal here, since only the
            // string is compared. A null d_topic on this side throws.
            return d_topic.EqualsOrdinal(other.d_topic);            
        }


        //
        // A topic string that has been fully qualified, stripped, and belongs to
        // the current mode of operation.  Only normalized topics can be used as keys in internal
        // data structures.
        //
        public class Normalized : TopicString
        {
            public Normalized(string topic)
            {
                d_topic = topic;
            }
        }

        //
        // A topic string passed in from the user. Probably needs to be normalized and
        // qualified before use.
        //
        public class FromUser : TopicString
        {
            public FromUser(string topic)
            {
                d_topic = topic;
            }
        }

        //
        // A topic string passed back from the back-end, as in a MESSAGE event.
        // In legacy mode, it is possible for us to receive 'bare' topics. Converting
        // these topics then requires appropriate qualification and normalization.
        //
        public class FromBackEnd : TopicString
        {
            public FromBackEnd(string topic)
            {
                d_topic = topic;
            }
        }

        //
        // A topic string after resolution; contains modifiers and possibly needs to be
        // normalized to be used as a key.
        //
        public class Resolved : TopicString
        {
            public Resolved(string topic)
            {
                d_topic = topic;
            }
        }

        //
        // The following are utility functions for use when dealing with strongly
        // typed topic strings above.
        //
        public static class Util
        {
            public static string getServiceName(TopicString.FromUser topic)
            {
                return getServiceName(topic.d_topic);
            }

            public static string getServiceName(TopicString.Resolved topic)
            {
                return getServiceName(topic.d_topic);
            }

            public static string getServiceName(TopicString.Normalized topic)
            {
                return getServiceName(topic.d_topic);
            }

            public static string getServiceName(TopicString.FromBackEnd topic)
            {
                return getServiceName(topic.d_topic);
            }

            /// <summary>
            /// The topic must start with "//" and contain two more '/'. For "//jaltetra/mktdata/IBM" the
            /// result is 13, the index of the '/' after "mktdata", so the service name is
            /// "//jaltetra/mktdata".
            /// </summary>
            private static int endOfServiceName(string topicString)
            {
                // A bare or relative topic is rejected here, and callers that must not throw catch
                // this ArgumentException.
                if (!topicString.StartsWith(FULLY_QUALIFIED_TOPIC_STRING_PREFIX))
                {
                    throw new ArgumentException("Invalid topic string: " + topicString);
                }

                int tokenStart = FULLY_QUALIFIED_TOPIC_STRING_PREFIX.Length;
                int pos = topicString.IndexOf(TOPIC_STRING_SEPARATOR, tokenStart);
                if (pos < 0)
                {
                    throw new ArgumentException("Invalid topic string: " + topicString);
                }
                tokenStart = pos + 1;
                pos = topicString.IndexOf(TOPIC_STRING_SEPARATOR, tokenStart);
                if (pos < 0)
                {
                    throw new ArgumentException("Invalid topic string: " + topicString);
                }
                return pos;
            }

            /// <summary>
            /// The returned service name keeps the leading "//" and never ends with the separator.
            /// </summary>
            private static string getServiceName(string topicString)
            {
                int end = endOfServiceName(topicString);
                return topicString.Substring(0, end);
            }

            private static readonly string FULLY_QUALIFIED_TOPIC_STRING_PREFIX = "//";
            private static readonly char TOPIC_STRING_SEPARATOR = '/';
            private static readonly string RESERVED_STRING_PATTERN = "JALTETRA:";
            private static readonly string CONTROL_TOPICLIST_SUFFIX = "/" + RESERVED_STRING_PATTERN + "CONTROL/TOPICLIST";
            private static readonly string OLD_CONTROL_TOPICLIST_SUFFIX = "/BLPCONTROL/TOPICLIST";

            public static TopicString.FromUser qualifySubscriptionString(string subscriptionString, string serviceName, string topicPrefix)
            {
                if (subscriptionString == null || subscriptionString.Length <= 0)
                {
                    throw new ArgumentException("Bad topic String: " + subscriptionString);
                }

                if (subscriptionString.StartsWith(FULLY_QUALIFIED_TOPIC_STRING_PREFIX))
                {
                    return new TopicString.FromUser(subscriptionString);
                }

                // Without a leading '/' the string becomes service + '/' + prefix + '/' + topic,
                // with slashes added only where missing. For service "//jaltetra/mktdata", prefix
                // "ticker" and topic "IBM" the result is "//jaltetra/mktdata/ticker/IBM".
                StringBuilder sb = new StringBuilder(serviceName);
                // A topic that starts with '/' is appended straight after the service name and the
                // prefix is not used.
                if (subscriptionString[0] != TOPIC_STRING_SEPARATOR)
                {
                    // An empty prefix still gets one separator here and nothing after it, so "IBM"
                    // with prefix "" becomes "//jaltetra/mktdata/IBM".
                    if (topicPrefix.Length == 0 || topicPrefix[0] != TOPIC_STRING_SEPARATOR)
                    {
                        sb.Append(TOPIC_STRING_SEPARATOR);
                    }

                    sb.Append(topicPrefix);

                    // Append '/' if needed
                    if (topicPrefix.Length > 0 && topicPrefix[topicPrefix.Length - 1] != TOPIC_STRING_SEPARATOR)
                    {
                        sb.Append(TOPIC_STRING_SEPARATOR);
                    }
                }
                sb.Append(subscriptionString);
                return new TopicString.FromUser(sb.ToString());
            }

            public static TopicString.Normalized nomalizeLegacyContributionTopic(TopicString.Resolved topic)
            {
                return new TopicString.Normalized(topic.d_topic);
            }

            public static string extractTopic(TopicString.Resolved topic)
            {
                return extractTopic(topic.d_topic);
            }

            public static string extractTopic(TopicString.Normalized topic)
            {
                return extractTopic(topic.d_topic);
            }

            public static string extractTopic(TopicString.FromBackEnd topic)
            {
                return extractTopic(topic.d_topic);
            }

            private static string extractTopic(string subscriptionString)
            {
                // Everything after the separator that ends the service name is returned, query
                // string included: "//jaltetra/mktdata/IBM?f=X" gives "IBM?f=X".
                return subscriptionString.Substring(endOfServiceName(subscriptionString) + 1);
            }

            public static string getTopic(string subscriptionString)
            {
                // The query string is cut off first, so separators inside it are never counted as
                // path tokens.
                int queryStringSeparatorIndex = subscriptionString.IndexOfInvariant('?');
                string topicWithoutQueryString;
                if (queryStringSeparatorIndex < 0)
                {
                    topicWithoutQueryString = subscriptionString;
                }
                else
                {
                    topicWithoutQueryString = subscriptionString.Substring(0, queryStringSeparatorIndex);
                }

                int len = topicWithoutQueryString.Length;

                int start = 0;

                // Skip past sections of the topic string
                int pre = 0;
                // Any topic starting with "//" is treated as fully qualified, so five separators
                // are skipped before the topic starts.
                if (isFullyQualfiedTopicString(topicWithoutQueryString))
                {
                    pre = 5; // the 5 tokens at the beginning of a fully qualified topic
                }
                else if (topicWithoutQueryString[0] == TOPIC_STRING_SEPARATOR)
                {
                    pre = 2; // fwd slash and svc name
                }
                for (int i = 0; i < pre; ++i)
                {
                    if (start >= len)
                    {
                        return topicWithoutQueryString; // String is shortened for some reason
                    }

                    // The search runs on the full string, not the trimmed one; because of the
                    // check on start against len above, a separator found in the query part still
                    // returns the trimmed topic unchanged.
                    int pos = subscriptionString.IndexOf(TOPIC_STRING_SEPARATOR, start);
                    if (pos < 0)
                    {
                        return topicWithoutQueryString; // Topic in wrong form.
                    }

                    start = pos + 1;
                }

                // When every token is used up, the whole topic without its query string is
                // returned instead of an empty string.
                if (start >= len)
                {
                    return topicWithoutQueryString; // All topic shortened due to its selection
                }

                return topicWithoutQueryString.Substring(start);
            }

            public static TopicString.Normalized normalizeTopicString(TopicString.Resolved topic)
            {
                return new TopicString.Normalized(normalizeTopicString(topic.d_topic));
            }

            public static TopicString.Normalized normalizeTopicString(TopicString.FromBackEnd topic)
            {
                return new TopicString.Normalized(normalizeTopicString(topic.d_topic));
            }

            /// <summary>
            /// Normalising removes only the query string (filters and options).
            /// "//jaltetra/mktdata/IBM?fields=BID" becomes "//jaltetra/mktdata/IBM".
            /// </summary>
            private static string normalizeTopicString(string topicString)
            {
                int pos = topicString.IndexOfInvariant('?');
                if (pos == -1)
                {
                    return topicString;
                }
                return topicString.Substring(0, pos);
            }

            public static bool isTopicStringReserved(TopicString.FromUser topicString)
            {
                try
                {
                    int tokenEnd = getServiceName(topicString).Length;
                    // The topic must have at least one character after the separator that ends the
                    // service name; otherwise it is never reserved.
                    if (topicString.d_topic.Length > tokenEnd + 1) {
                        string next = topicString.d_topic.Substring(tokenEnd + 1);
                        return next.StartsWith(RESERVED_STRING_PATTERN);
                    }
                }
                catch (ArgumentException)
                {
                    // Ignore...
                }
                return false;
            }

            public static bool isTopicAnnouncementTopic(TopicString.Normalized topicString)
            {
                try
                {
                    int tokenEnd = getServiceName(topicString).Length;
                    // Here the rest begins at the separator itself, which is why both suffix
                    // constants start with '/'.
                    string next = topicString.d_topic.Substring(tokenEnd);
                    return (next.StartsWith(CONTROL_TOPICLIST_SUFFIX) || next.StartsWith(OLD_CONTROL_TOPICLIST_SUFFIX));
                }
                catch (ArgumentException)
                {
                    // Ignore...
                }
                return false;
            }

            public static TopicString.FromUser asTopicStringFromUser(TopicString.Normalized topic)
            {
                return new TopicString.FromUser(topic.d_topic);
            }

            public static TopicString.Resolved resolveWithEcho(TopicString.FromUser topic)
            {
                return new TopicString.Resolved(topic.d_topic);
            }

            public static TopicString.Normalized cloneWithServiceName(TopicString.Normalized topic, string svcName)
            {
                // The new service name is joined to the rest with one '/', so svcName should not
                // end in '/'. "//jaltetra/a/X" with "//jaltetra/b" becomes "//jaltetra/b/X".
                int end = endOfServiceName(topic.d_topic);
                StringBuilder sb = new StringBuilder(svcName);
                sb.Append("/");
                sb.Append(topic.d_topic.Substring(end + 1));
                return new TopicString.Normalized(sb.ToString());
            }

            public static bool isWellFormedTopic(string topicString)
            {
                try
                {
                    int end = endOfServiceName(topicString);
                    // endOfServiceName always returns an index inside the string, so this is true
                    // whenever no exception was thrown, even for "//a/b/" with an empty topic.
                    return topicString.Length > end;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            public const string SNAPSHOT_FILTER = "API::SNAPSHOT";
            public const string NO_BANDWIDTH_SAVING_FILTER = "API::NOBWSV";

            public static string AppendFilterIfAbsent(string subscriptionString, string filter)
            {
                // This is a plain substring check, so a filter that appears anywhere in the
                // string, even in the topic part, counts as present.
                if (subscriptionString.ContainsInvariant(filter))
                {
                    return subscriptionString;
                }
                
                StringBuilder builder = new StringBuilder(subscriptionString);
                int ix = subscriptionString.IndexOfInvariant('?');
                if (ix == -1)
                {
                    // No query string.
                    builder.Append('?');
                }
                else if (ix != subscriptionString.Length - 1)
                {
                    // Query string, but not empty.
                    builder.Append('&');
                }
                builder.Append(filter);
                return builder.ToString();
            }

            private static bool isFullyQualfiedTopicString(string topicString)
            {
                return topicString.StartsWith(FULLY_QUALIFIED_TOPIC_STRING_PREFIX);
            }
        }
    }
}
