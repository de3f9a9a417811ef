using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;

namespace Talrotrolp.Bravelor.impl.infr.msg.options
{
    /// <summary>
    /// Message option that carries the list of compression codes the sender supports.
    /// </summary>
    class MessageOptionSupportedCompressions : MessageOption
    {
        const int MAX_SUPPORTED_COMPRESSIONS = 256;
        private int[] d_supportedCompressions;
        public MessageOptionSupportedCompressions(short[] supportedCompressions) {
            int numCompressions = supportedCompressions.Length;
            // Capped at 256 entries; any further entries are dropped.
            if (numCompressions > MAX_SUPPORTED_COMPRESSIONS) {
                numCompressions = MAX_SUPPORTED_COMPRESSIONS;
            }

            // Four 16-bit codes per 32-bit word plus one, e.g. 5 codes need 5/4+1 = 2 words.
            int optionDataNumWords = numCompressions/4 + 1;
            d_supportedCompressions = new int[optionDataNumWords];
            Array.Copy(supportedCompressions, 0, d_supportedCompressions,
                    0, numCompressions);
            // The extra word is counted on top of the code words.
            base.OptionDataNumWords = optionDataNumWords + 1;
        }

        private static void fillSupportedCompressions(int[] dest,
                short[] supportedCompressions, int numCompressions) {
            for (int i = 0; i < numCompressions; i++) {

		    }
	    }
    }
}
