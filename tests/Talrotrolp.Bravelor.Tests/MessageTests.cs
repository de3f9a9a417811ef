/*
 * Round-trips message framing through byte streams: a prolog carrying an odd-length authorization
 * token and a request guid, the word count of a supported compressions option, and a chain of
 * options where each read must stop exactly at the start of the next. Output buffers are merged
 * into one before reading back.
 */
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options;
using Talrotrolp.Bravelor.Internal.Requests;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    public class MessageTests
    {
        [Fact]
        public void PrologWithAnOddLengthTokenReadsBackItsRequestGuid()
        {
            MessageProlog prolog = new MessageProlog(MessageType.REQUEST, 42);
            prolog.SetContextId(7);
            prolog.AppendOption(new MessageOptionAuthorizationToken(1, new byte[] { 1, 2, 3, 4, 5 }));
            // Created after the five-byte token is appended; the final assertion shows that the
            // odd-length token does not stop the guid from being read back.
            RequestGuid guid = prolog.EnsureRequestGuid();

            ByteBufferOutputStream output = new ByteBufferOutputStream();
            prolog.streamOut(output);
            MessageProlog read = new MessageProlog();
            // The output stream may hold several buffers, so MergeBuffers joins them into one
            // before reading.
            read.streamIn(new ByteBufferInputStream(StreamUtilities.MergeBuffers(output.Reset())));

            Assert.Equal(guid, read.GetRequestGuid());
        }

        [Fact]
        public void SupportedCompressionsOptionCountsItsWordsOnce()
        {
            // Two 16-bit codes take 2/2 + 1 = 2 words.
            var option = new Talrotrolp.Bravelor.impl.infr.msg.options.MessageOptionSupportedCompressions(new short[] { 1, 2 });

            Assert.Equal(2, option.optionDataNumWords());
        }

        [Fact]
        public void OptionsAfterPaddedBerOptionsReadBack()
        {
            var claims = new List<Claim> { new Claim { key = "k", value = "v" } };
            ByteBufferOutputStream output = new ByteBufferOutputStream();
            new InfrastructureClaimsOption(claims).streamOut(output);
            new MessageOptionServiceMetadata(new ServiceMetadataOption { serviceName = "//s" }).streamOut(output);
            new MessageOptionTimeout(9).streamOut(output);
            var input = new ByteBufferInputStream(StreamUtilities.MergeBuffers(output.Reset()));

            var claimsRead = new InfrastructureClaimsOption(new List<Claim>());
            claimsRead.streamIn(input);
            var metadataRead = new MessageOptionServiceMetadata(new ServiceMetadataOption());
            metadataRead.streamIn(input);
            // RawOption reads the third option without knowing its kind, so its type shows that
            // the two BER options before it consumed exactly their own bytes.
            var next = new RawOption();
            next.streamIn(input);

            Assert.Equal("v", claimsRead.InfrastructureClaims.claims[0].value);
            Assert.Equal("//s", metadataRead.ServiceMetadataOption.serviceName);
            Assert.Equal(MessageOption.PROTOCOL_OPTION_TIMEOUT, next.type());
        }
    }
}
