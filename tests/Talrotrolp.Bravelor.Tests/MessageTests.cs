/*
 * Writes a MessageProlog with a context id, a five-byte authorization token option and a request
 * guid, reads it back into an empty prolog, and checks that the guid survives. The odd token
 * length checks that the option's size does not shift where the guid is read from.
 */
using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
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
            RequestGuid guid = prolog.EnsureRequestGuid();

            ByteBufferOutputStream output = new ByteBufferOutputStream();
            prolog.streamOut(output);
            MessageProlog read = new MessageProlog();
            read.streamIn(new ByteBufferInputStream(StreamUtilities.MergeBuffers(output.Reset())));

            Assert.Equal(guid, read.GetRequestGuid());
        }
    }
}
