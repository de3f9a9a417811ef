/*
 * Builds a type 4 option carrying an int token type followed by the token bytes, zero-padded to a
 * whole number of words.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    // ReSharper disable InconsistentNaming

    internal class MessageOptionAuthorizationToken : MessageOption
    {
        private const int FIXED_SIZE_IN_WORDS = 1;

        private readonly int d_tokenType;
        private readonly byte[] d_tokenData;

        /// <summary>
        /// A 5-byte token gives (5 + 3) / 4 = 2 words plus 1 for the type, 3 in all. A null token
        /// yields null through ?., and ?? turns it into 0, leaving 1 word.
        /// </summary>
        public MessageOptionAuthorizationToken(int tokenType, byte[] tokenData)
            : base(4, FIXED_SIZE_IN_WORDS + ((tokenData?.Length + 3)/4 ?? 0))
        {
            d_tokenType = tokenType;
            d_tokenData = tokenData;
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteInt(d_tokenType);

            if (d_tokenData != null)
            {
                bbos.WriteBytes(d_tokenData);
                int padding = (4 - d_tokenData.Length % 4) % 4;
                if (padding > 0)
                {
                    bbos.WriteBytes(new byte[padding]);
                }
            }
        }
    }

    // ReSharper restore InconsistentNaming
}
