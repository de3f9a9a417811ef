using System;
using System.Text;

namespace Talrotrolp.Bravelor.impl
{
    /**
     * Utility class for handling fully qualified topic string as well as generic topic strings
     *<p>
     * EXAMPLE:
     * //jaltetra/ccc-streaming_north/cm2004c/cd?fields=PRICE
     * service name: //jaltetra/ccc-streaming_north
     * user topic prefix: cm2004c/cd?fields=PRICE
     * topics: cm2004c/cd
     ***/
    
    internal sealed class TopicStringUtil
    {

        private const string FULLY_QUALIFIED_TOPIC_STRING_PREFIX = "//";
        private const char TOPIC_STRING_SEPARATOR = '/';
        private const string RESERVED_STRING_PATTERN  = "JALTETRA:";

        private const string CONTROL_TOPICLIST_SUFFIX = "/JALTETRA:CONTROL/TOPICLIST";
        
        private const string OLD_CONTROL_TOPICLIST_SUFFIX = "/BLPCONTROL/TOPICLIST";
        
        /***
         * Get the service name of fully qualified topic string
         * Example: "//jaltetra/ccc-streaming_north/cm2004c/cd"
         * return "//jaltetra/ccc-streaming_north"
         ***/
        public static String getServiceName(String topicString) {
            // Only strings starting with "//" are accepted; a null topicString throws from
            // StartsWith instead of being rejected here.
            if (!topicString.StartsWith(FULLY_QUALIFIED_TOPIC_STRING_PREFIX)) {
                throw new ArgumentException("Invalid topic string: " + topicString);
            }
            // find the third separator

            int next = -1;
            // The search starts after the leading "//", so the first hit is the slash after the
            // source and the second ends the service name. For
            // "//jaltetra/ccc-streaming_north/cm2004c/cd" the result is "//jaltetra/ccc-streaming_north".
            int curr = FULLY_QUALIFIED_TOPIC_STRING_PREFIX.Length;
            if ((next = topicString.IndexOf(TOPIC_STRING_SEPARATOR, curr)) < 0) {
                throw new ArgumentException("Invalid topic string: " + topicString);
            }
            curr = next + 1;
            // A string with only one slash after "//" (for example "//jaltetra/svc") has no topic part
            // and is rejected.
            if ((next = topicString.IndexOf(TOPIC_STRING_SEPARATOR, curr)) < 0) {
                throw new ArgumentException("Invalid topic string: " + topicString);
            }
            return topicString.Substring(0, next);
        }

        /**
         * if the topicString is fully qualified,  will be returned as is,
         * otherwise, the service name and topicprefix  will be prepended
         * */
        public static String qualifyTopicString(String topicString, String serviceName, String topicPrefix) {
            // An empty topic is rejected, but serviceName and topicPrefix are not checked; a null
            // topicPrefix fails once the prefix branch reads it.
            if (topicString == null || topicString.Length <= 0) {
                throw new ArgumentException("Bad topic String: " + topicString);
            }

            if (topicString.StartsWith(FULLY_QUALIFIED_TOPIC_STRING_PREFIX)) {
                // fully qualified topic string is not qualified by the service name and topic prefix
                return topicString;
            }

            StringBuilder qualifiedTopic = new StringBuilder(serviceName);

            // handling topic prefix
            if (topicString[0] != TOPIC_STRING_SEPARATOR) {
                // This guarantees exactly one separator between service name and prefix. With an
                // empty prefix only a single "/" is added, so "//jaltetra/svc" plus "cm2004c" gives
                // "//jaltetra/svc/cm2004c".
                if (topicPrefix.Length <= 0 || topicPrefix[0] != TOPIC_STRING_SEPARATOR) {
                    qualifiedTopic.Append(TOPIC_STRING_SEPARATOR);
                }
                qualifiedTopic.Append(topicPrefix);
                // This puts a separator between prefix and topic unless the prefix already ends
                // with one, so "cm2004c" plus "cd" gives ".../cm2004c/cd".
                if (topicPrefix.Length > 0 && topicPrefix[topicPrefix.Length - 1] != TOPIC_STRING_SEPARATOR) {
                    qualifiedTopic.Append(TOPIC_STRING_SEPARATOR);
                }
            }

            qualifiedTopic.Append(topicString);

            return qualifiedTopic.ToString();
        }

        /**
         * returns actual topicString specified in a qualified topic uts string OR
         * NULL if subscriptionString is not a fully qualified
         */
        public static String extractTopicFromUts(String subscriptionString) {
            if (!isFullyQualfiedTopicString(subscriptionString)) {
                return null;
            }

            int pos = -1;
            String normalizedSubscriptionString;
            // Everything from the first "?" on is a parameter list and is never part of the topic.
            if ((pos = subscriptionString.IndexOf('?')) < 0) {
                normalizedSubscriptionString = subscriptionString;
            } else {
                normalizedSubscriptionString = subscriptionString.Substring(0, pos);
            }

            int size = normalizedSubscriptionString.Length;
            // Four slashes are skipped: the two leading ones, the one after the source and the one
            // after the service. The topic starts just after the fourth.
            int numSeparators = 4; // "//" src "/" service "/" topic
            pos = 0;
            for (int i = 0; i < numSeparators; i++) {
                if (pos >= size) {
                    return null;
                }
                // The search runs over the full string rather than the trimmed one. The pos >=
                // size check keeps a slash found inside the "?" parameters from yielding a topic.
                if ((pos = subscriptionString.IndexOf(TOPIC_STRING_SEPARATOR, pos)) < 0) {
                    return null;
                }
                pos += 1;
            }

            // A string that ends right after the service slash has an empty topic, and null is
            // returned rather than "".
            if (pos >= size) {
                return null;
            }
            return normalizedSubscriptionString.Substring(pos);
        }

        /**
         * returns the actual topic embedded in the uts string
         */
        public static String getTopic(String subscriptionString) {
            int pos = -1;
            String normalizedSubscriptionString;
            if ((pos = subscriptionString.IndexOf('?')) < 0) {
                normalizedSubscriptionString = subscriptionString;
            } else {
                normalizedSubscriptionString = subscriptionString.Substring(0, pos);
            }

            int size = normalizedSubscriptionString.Length;
            int numSeparators;
            // Fully qualified strings skip five slashes, one more than extractTopicFromUts. Here
            // each loop step passes a slash only after finding it, which needs one extra step to
            // step past the fourth.
            if (isFullyQualfiedTopicString(normalizedSubscriptionString)) {
                numSeparators = 5; // "//" src "/" service "/" topic
            }
            else if (normalizedSubscriptionString[0] == TOPIC_STRING_SEPARATOR) {
                numSeparators = 2; // slash service "/" topic
            }
            else {
                numSeparators = 0;
            }
            pos = 0;
            for (int i = 0; i < numSeparators; ++i) {
                // When fewer separators are present than expected, the string without its
                // parameters is returned whole, so this method never returns null.
                if (pos >= size) {
                    return normalizedSubscriptionString;
                }
                if ((pos = subscriptionString.IndexOf(TOPIC_STRING_SEPARATOR, pos)) < 0) {
                    return normalizedSubscriptionString;
                }
                pos += 1;
            }

            if (pos >= size) {
                return normalizedSubscriptionString;
            }
            return normalizedSubscriptionString.Substring(pos);
        }

        /****
         * remove all parameters specified in uri if present,
         * else returns the subscriptionString as is
         * if topicString is //jaltetra/src?params, return //jaltetra/src
         */
        public static String normalizeTopicString(String topicString)
        {
            int pos = topicString.IndexOf('?');
            if (pos == -1)
            {
                return topicString;
            }
            return topicString.Substring(0, pos);
        }

        public static bool isTopicStringReserved(String topicString) {
            try {
                int serviceNameSize = getServiceName(topicString).Length;
                // The check needs at least one character after the service name and its trailing
                // "/". Only then is the text after that slash tested for the "JALTETRA:" prefix.
                if (topicString.Length > serviceNameSize + 1) {
                    return topicString.Substring(serviceNameSize + 1).StartsWith(RESERVED_STRING_PATTERN);
                }
            } catch (ArgumentException) {
                return false;
            }
            return false;
        }

        public static bool isTopicAnnouncementTopic(String topicString) {
            try {
                int serviceNameSize = getServiceName(topicString).Length;
                // The topic path keeps its leading "/", which is why both suffix constants start
                // with a slash. Either the current or the older control spelling counts as a topic
                // announcement.
                String topicPath = topicString.Substring(serviceNameSize);
                return (topicPath.StartsWith(CONTROL_TOPICLIST_SUFFIX) 
                    || topicPath.StartsWith(OLD_CONTROL_TOPICLIST_SUFFIX));
            } catch (ArgumentException) {
                return false;
            }
        }

        private static bool isFullyQualfiedTopicString(String topicString) {
            return topicString.StartsWith(FULLY_QUALIFIED_TOPIC_STRING_PREFIX);
        }
    
    }
}
