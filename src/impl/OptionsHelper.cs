/*
 * Turns a newline-separated user option string into a list of wire message options, always headed
 * by one shared user-agent option built once in the static constructor. getOptions splits the
 * input on newlines, joins lines carrying the feature-usage prefix into one value separated by
 * ampersands, and joins all other lines into one newline-separated value. createOption then wraps
 * each non-empty value as a raw option, NUL-terminated and padded to a multiple of four bytes.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Talrotrolp.Bravelor.impl.infr.msg.options;

namespace Talrotrolp.Bravelor.impl {

    // The OptionsHelper is responsible for processing options.
    // User options are processed according to the list below:
    // user option     -> internal representation (visible at the wire)
    // "FeatureUsage//apiflag1\nFeatureUsage//apiflag2" -> FEATURE_USAGE=apiflag1&apiflag2
    // any other user options -> OPTIONS=useroption1\nuseroption2\n...
    internal class OptionsHelper {
        private static char[] DELIMS = "\n".ToCharArray();
        private static string FEATURE_USAGE_OPTION = "FeatureUsage//";
        private static char FEATURE_SEPARATOR = '&';

        private const int USER_AGENT_INFO_OPTION_TYPE = 9;
        private const int FEATURE_USAGE_OPTION_TYPE = 1047;
        private const int USER_OPTIONS_OPTION_TYPE = 4098;

        private static List<MessageOption> s_userAgentInfoOptionList;
        private static MessageOption s_userAgentInfoOption;
        /// <summary>
        /// Zero characters used as alignment filler; createOption never takes more than three of
        /// them.
        /// </summary>
        private static char[] PADDING = new char[4];

        static OptionsHelper() {
            s_userAgentInfoOptionList = new List<MessageOption>(1);
            StringBuilder uai = new StringBuilder(UserAgentInfo.getUserAgentInfo());
            s_userAgentInfoOption = createOption(USER_AGENT_INFO_OPTION_TYPE, uai);
            s_userAgentInfoOptionList.Add(s_userAgentInfoOption);
        }
     
        public static List<MessageOption> getOptions(string userOptions) {

            if (userOptions == null) {
                // Returns a new copy so callers can change their list without touching the cached
                // one.
                return new List<MessageOption>(s_userAgentInfoOptionList);
            }
            StringBuilder featureUsageOptions = null;
            StringBuilder regularUserOptions = null;

            string[] lines = userOptions.Split(DELIMS);
            foreach (string line in lines) {
                if (line.StartsWith(FEATURE_USAGE_OPTION))
                {
                    //check that this is the first FEATURE_USAGE option; else add '&' separator
                    if (featureUsageOptions == null) {
                        featureUsageOptions = new StringBuilder();
                    }
                    else {
                        featureUsageOptions.Append(FEATURE_SEPARATOR);
                    }
                    // Drops the prefix, so the lines "FeatureUsage//a" and "FeatureUsage//b" give
                    // "a&b".
                    featureUsageOptions.Append(line, FEATURE_USAGE_OPTION.Length, line.Length - FEATURE_USAGE_OPTION.Length);                    
                }
                else {
                    //check that this is the first regular option; else add '\n' separator. 
                    if (regularUserOptions == null) {
                        // Empty lines are kept, so the input "x\n" splits into "x" and "" and
                        // yields "x\n".
                        regularUserOptions = new StringBuilder(line);
                    }
                    else {
                        regularUserOptions.Append("\n");
                        regularUserOptions.Append(line);
                    }
                }
            }

            List<MessageOption> optionList = new List<MessageOption>();
            optionList.Add(s_userAgentInfoOption);

            // The length check matters because createOption reads the last character; a lone empty
            // regular line leaves a zero-length builder that would fail there.
            if(featureUsageOptions != null && featureUsageOptions.Length > 0) {
                optionList.Add(createOption(FEATURE_USAGE_OPTION_TYPE, featureUsageOptions));
            }
            if (regularUserOptions != null && regularUserOptions.Length > 0) {
                optionList.Add(createOption(USER_OPTIONS_OPTION_TYPE, regularUserOptions));
            }
            return optionList;
        }

        private static MessageOption createOption(int optionType, StringBuilder optionValue) {
            // Adds a terminator only when the value does not already end in NUL.
            if (optionValue[optionValue.Length - 1] != 0) {
                optionValue.Append('\0');
            }
            // Rounds up to the next multiple of four: "ab" plus NUL is 3 characters, so padding is
            // 1, giving 4 characters and a word count of 1.
            int padding = (4 - (optionValue.Length & 0x3)) & 0x3;
            optionValue.Append(PADDING, 0, padding);
            // Each character becomes one ASCII byte, so Length / 4 equals the byte length in
            // 4-byte words. The caller's builder is changed in place.
            return new RawOption(optionType, Encoding.ASCII.GetBytes(optionValue.ToString()),
                optionValue.Length / 4);
        }
    }
}
