/*
 * Builds an authorization-token message option. On the wire it is the base option header, a 4-byte
 * token type, then the token bytes zero-padded to a whole word. setTokenData recomputes the word
 * count held by the base class, and it and streamOut both lock the instance, so the size and the
 * data change together between writes.
 */
using Talrotrolp.Bravelor.impl;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl.infr.msg.options {
    /// <summary>
    /// Authorization token option. Its size in words is one word for the token type plus the token
    /// bytes divided by 4, rounded up; the token is zero-padded to a whole word.
    /// </summary>
    internal class MessageOptionAuthorizationToken : MessageOption {
        private const int FIXED_SIZE_IN_WORDS = 1;

        private int d_tokenType;
        private byte[] d_tokenData;

        public MessageOptionAuthorizationToken(short optionType,
                int tokenType,
                byte[] tokenData)
            : base (optionType,
                    FIXED_SIZE_IN_WORDS + (tokenData != null ? (tokenData.Length + 3) / 4 : 0)) {
            d_tokenType = tokenType;
            d_tokenData = tokenData;
        }

        /// <summary>
        /// Uses the standard authorization-token option type and a token type of 0.
        /// </summary>
        public MessageOptionAuthorizationToken(byte[] tokenData)
            : this((short)MessageOption.Fields.AUTHORIZATION_TOKEN, 0, tokenData) {
                    
        }

        public int tokenType() {
            return d_tokenType;
        }

        public byte[] tokenData() {
            return d_tokenData;
        }

        public void setTokenData(byte[] tokenData) {
            lock(this) {
                setOptionDataNumWords(
                        FIXED_SIZE_IN_WORDS + (tokenData != null ? (tokenData.Length + 3) / 4 : 0));
                d_tokenData = tokenData;
            }
        }

        public override void streamOut(ByteBufferOutputStream bbos) {
            base.streamOut(bbos);
            // The token type is written outside the lock; only the token data and its padding are
            // read under it.
            bbos.writeInt(d_tokenType);

            lock(this) {
                if (d_tokenData != null) {
                    bbos.writeBytes(d_tokenData);
                    // Example: length 5 gives (4 - 1) % 4 = 3 padding bytes. Length 8 gives (4 -
                    // 0) % 4 = 0, so nothing is added.
                    int padding = (4 - d_tokenData.Length % 4) % 4;
                    if (padding > 0) {
                        bbos.writeBytes(new byte[padding]);
                    }
                }
            }
        }
    }
}
