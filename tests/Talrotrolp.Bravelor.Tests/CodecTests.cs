/*
 * Tests BER codec details and a stream channel at the byte level: a nil field followed by a normal
 * one, real numbers in non-default binary forms, the attribute order of an object ID resolve
 * result, and leftover bytes from one network read serving the next read.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Ber;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network;
using Talrotrolp.Bravelor.Internal.Infrastructure.Network.Interfaces;
using Talrotrolp.Bravelor.Internal.Infrastructure.Threading.Implementation;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Logging;
using Xunit;

namespace Talrotrolp.Bravelor.Tests
{
    public class CodecTests
    {
        /// <summary>
        /// Passed as the flags argument when encoding and decoding field 1, while field 2 passes 0.
        /// </summary>
        private const int Nillable = 0x80000;

        [Fact]
        public void NilNillableFieldIsFollowedByTheNextField()
        {
            var bbos = new ByteBufferOutputStream();
            BerEncoderUtilImp.EncodeNullable(bbos, (int?)null, BerConstants.ContextSpecific, 1, Nillable, false);
            BerEncoderUtilImp.EncodeNullable(bbos, (int?)7, BerConstants.ContextSpecific, 2, 0, false);
            var bbis = new ByteBufferInputStream(bbos.Reset()[0]);
            var counter = new BytesConsumedCounter();

            // Peeks the tag type without consuming it; GetIdentifierOctets then consumes the
            // identifier and returns the tag number.
            int type = BerUtil.PeekTagType(bbis);
            Assert.Equal(1, BerUtil.GetIdentifierOctets(bbis, counter));
            Assert.Null(BerDecoderUtilImpl.DecodeNullable(bbis, (int?)null, type, Nillable, false, counter));

            // Field 2 decodes to 7 only if decoding the nil of field 1 consumed exactly its own
            // bytes.
            type = BerUtil.PeekTagType(bbis);
            Assert.Equal(2, BerUtil.GetIdentifierOctets(bbis, counter));
            Assert.Equal(7, BerDecoderUtilImpl.DecodeNullable(bbis, (int?)null, type, 0, false, counter));
        }

        [Fact]
        public void BinaryRealsWithScaleBaseEightAndLongExponentDecode()
        {
            // 3 * 2^1 (scale factor 1), 1 * 8^1 (base 8), 1 * 2^1 (exponent length in its own octet).
            Assert.Equal(6.0, DecodeReal(0x03, 0x84, 0x00, 0x03));
            // 0x90 selects base 8, with exponent 1 and mantissa 1, giving 8.
            Assert.Equal(8.0, DecodeReal(0x03, 0x90, 0x01, 0x01));
            // 0x83 puts the exponent length (1) in the next octet, then exponent 1 and mantissa 1
            // give 2.
            Assert.Equal(2.0, DecodeReal(0x04, 0x83, 0x01, 0x01, 0x01));
        }

        [Fact]
        public void ResolveResultIsReadInTheOrderItIsWritten()
        {
            var result = new ObjectIdResolveResult();
            // Both proxies log attribute ids in call order, and the test compares the two logs.
            AttributeVisitor writer = DispatchProxy.Create<AttributeVisitor, AttributeOrder>();
            AttributeManipulator reader = DispatchProxy.Create<AttributeManipulator, AttributeOrder>();
            result.AccessAttributes(writer);
            result.ManipulateAttributes(reader);
            Assert.Equal(((AttributeOrder)(object)writer).Ids, ((AttributeOrder)(object)reader).Ids);
        }

        public class AttributeOrder : DispatchProxy
        {
            public List<int> Ids { get; } = new List<int>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Ids.Add(((AttributeInfo)args[1]).id());
                // args[1] describes the attribute; calls other than visitAttribute get their first
                // argument back, so the values stay unchanged.
                return method.Name == "visitAttribute" ? 0 : args[0];
            }
        }

        /// <summary>
        /// The leading byte is the content length, matching the count of octets after it in each
        /// call above.
        /// </summary>
        private static double DecodeReal(params byte[] content)
        {
            var bbis = new ByteBufferInputStream(ByteBuffer.Wrap(content));
            return BerUtil.GetDoubleValue(bbis, new BytesConsumedCounter());
        }

        [Fact]
        public void BufferedBytesServeTheNextRead()
        {
            var loggers = LoggerCreator.NewForUnitTest();
            var stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            var channel = new CbStreamChannel(stream, new TimerEventManagerFactory(),
                new ThreadPoolDispatcher(loggers), null, null, loggers);

            // Both messages arrive in one network read; the first read takes only its four bytes.
            Assert.Equal(ReadStatus.Success, channel.Read(4, (s, status, data) => status.NumConsumed = 4));

            // Starts as Closed so the check fails if the callback never runs.
            ReadStatus second = ReadStatus.Closed;
            byte first = 0;
            Assert.Equal(ReadStatus.Success, channel.Read(4, (s, status, data) =>
            {
                second = s;
                // The first read consumed bytes 1..4, so 5 here can only come from the buffered
                // remainder.
                first = data == null ? (byte)0 : data.Get();
                status.NumConsumed = 4;
            }));
            Assert.Equal(ReadStatus.Success, second);
            Assert.Equal(5, first);
        }
    }
}
