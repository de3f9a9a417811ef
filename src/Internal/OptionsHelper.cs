/*
 * Builds the list of message options for a request. The user agent option always comes first,
 * followed by a feature usage option when the user option text has lines starting with
 * "FeatureUsage//". The feature values are joined with '&' and, like the user agent text, encoded
 * as a NUL-terminated UTF-8 payload that is padded by SystemUtilities and sized in 4-byte words.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using System;
using System.Collections.Generic;
using System.Text;

namespace Talrotrolp.Bravelor.Internal
{
    internal class OptionsHelper
    {
        private const String FeatureUsageOption = "FeatureUsage//";

        private const char FeatureSeparator = '&';

        private const int UserAgentInfoOptionType = 9;

        private const int FeatureUsageInfoOptionType = 1047;

        private const int WordSize = 4;

        private static readonly char[] Delims = "\n".ToCharArray();

        private static readonly char[] Padding = new char[4];

        /// <summary>
        /// Built once, when the class is first used, and shared by every list that is returned.
        /// </summary>
        private static readonly RawOption UserAgentInfoOption =
        createOption(UserAgentInfoOptionType, new StringBuilder(UserAgentInfo.GetUserAgentInfo()));

        private static readonly List<MessageOption> UserAgentInfoOptionList =
            new List<MessageOption>() { UserAgentInfoOption };

        public static List<MessageOption> getOptions(String userOptions)
        {
            if (userOptions == null)
            {
                // Returns a new list on each call, so callers can change it without touching the
                // shared template.
                return new List<MessageOption>(UserAgentInfoOptionList);
            }

            StringBuilder featureBuilder = null;
            // For example, "FeatureUsage//a\nother\nFeatureUsage//b" collects "a&b", and lines
            // without the prefix are ignored.
            foreach (String option in userOptions.Split(Delims))
            {
                if (option.StartsWith(FeatureUsageOption))
                {
                    if (featureBuilder == null)
                    {
                        featureBuilder = new StringBuilder();
                    }
                    else
                    {
                        featureBuilder.Append(FeatureSeparator);
                    }

                    featureBuilder.Append(option, FeatureUsageOption.Length,
                                option.Length - FeatureUsageOption.Length);
                }
            }
            List<MessageOption> options = new List<MessageOption>();
            options.Add(UserAgentInfoOption);
            // A lone "FeatureUsage//" line leaves the builder empty, so no empty feature option is
            // created.
            if (featureBuilder != null && featureBuilder.Length > 0)
            {
                options.Add(createOption(FeatureUsageInfoOptionType, featureBuilder));
            }

            return options;
        }

        public static List<MessageOption> getDefaultOptions()
        {
            return getOptions(null);
        }

        private static RawOption createOption(int optionType, StringBuilder optionValue)
        {
            // Reads the last character, so the builder must be non-empty. A terminating NUL is
            // added only when one is not already there.
            if (optionValue[optionValue.Length - 1] != '\0')
            {
                optionValue.Append('\0');
            }

            int padSize = SystemUtilities.ComputeWordAlignedPaddingLength(
                                                    Encoding.UTF8.GetByteCount(optionValue.ToString()));
            // Padding holds NUL characters, each one UTF-8 byte long, so padSize characters add
            // exactly padSize bytes.
            optionValue.Append(Padding, 0, padSize);
            byte[] data = Encoding.UTF8.GetBytes(optionValue.ToString());
            // The third argument is the payload length counted in 4-byte words.
            return new RawOption(optionType, data, data.Length / WordSize);
        }

    }
}
