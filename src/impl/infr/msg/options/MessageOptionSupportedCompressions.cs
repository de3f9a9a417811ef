/*
 * Builds a message option carrying a list of supported compression codes, capped at 256 entries,
 * and sets the option's data size in 32-bit words from that count.
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    class MessageOptionSupportedCompressions : MessageOption
    {
        const int MAX_SUPPORTED_COMPRESSIONS = 256;
        private int[] d_supportedCompressions;
        public MessageOptionSupportedCompressions(short[] supportedCompressions) {
            // Input beyond 256 codes is dropped without error. For example, 300 codes keep the
            // first 256, giving 256/2+1 = 129 words.
            int numCompressions = supportedCompressions.Length;
            if (numCompressions > MAX_SUPPORTED_COMPRESSIONS) {
                numCompressions = MAX_SUPPORTED_COMPRESSIONS;
            }

            // Two 16-bit codes per 32-bit word plus one, e.g. 5 codes need 5/2+1 = 3 words.
            int optionDataNumWords = numCompressions/2 + 1;
            d_supportedCompressions = new int[numCompressions];
            // Array.Copy widens each short code into an int element.
            Array.Copy(supportedCompressions, 0, d_supportedCompressions,
                    0, numCompressions);
            base.OptionDataNumWords = optionDataNumWords;
        }

        private static void fillSupportedCompressions(int[] dest,
                short[] supportedCompressions, int numCompressions) {
            for (int i = 0; i < numCompressions; i++) {

		    }
	    }
    }
}
