/*
 * Carries a list of claims as a message option whose data is the BER encoding of an
 * InfrastructureClaims sequence, padded to a whole number of four-byte words. The constructor sets
 * the option type, copies the claims and encodes them once into a private buffer. streamOut writes
 * the base header and then that buffer. streamIn reads the header, decodes the claims, then moves
 * past any padding using the header's word count.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
    internal class InfrastructureClaimsOption : MessageOption
    {
        private readonly ByteBufferOutputStream encodedBuffer = new ByteBufferOutputStream();

        public InfrastructureClaims InfrastructureClaims { get; } = new InfrastructureClaims();

        public InfrastructureClaimsOption([NotNull] IReadOnlyList<Claim> claims)
        {
            Precondition.ParameterNotNull(claims, nameof(claims));
            setType((int)ProtocolOptionInfrastructureClaims);
            InfrastructureClaims.claims.AddRange(claims);
            Encode();
        }

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);
            bbos.WriteBytes(encodedBuffer);
        }

        public override void streamIn(ByteBufferInputStream bbis)
        {
            base.streamIn(bbis);
            Decode(bbis);
        }

        private void Encode()
        {
            encodedBuffer.Clear();
            BerEncoderUtil.Encode(encodedBuffer, InfrastructureClaims);
            // Pads to the next four-byte word: a 10-byte encoding leaves 2, so 2 padding bytes
            // bring it to 12 bytes, or 3 data words.
            int padding = encodedBuffer.Size % 4;
            if (padding > 0)
            {
                padding = 4 - padding;
                encodedBuffer.WritePadding(padding);
            }
            setOptionDataNumWords(encodedBuffer.Size / 4);
        }

        private void Decode(ByteBufferInputStream bbis)
        {
            // Start of the option data, so the skip below measures the declared length from here
            // rather than from where decoding stopped.
            int start = bbis.Position;
            BerDecoderUtil.Decode(bbis, InfrastructureClaims);
            // Skips the padding so the next option is read from the word after this one.
            bbis.Skip(start, optionDataNumWords() * 4);
        }
    }
}
