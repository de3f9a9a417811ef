/*
 * Wraps a ServiceMetadataOption as a type 4110 message option whose data is the BER encoding of
 * that object, padded to whole words. The encoding is built once in the constructor and cached,
 * and streamOut writes the base header followed by those cached bytes. streamIn reads the header,
 * decodes into the existing ServiceMetadataOption instance, and then moves the stream to the end
 * of the declared data.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using JetBrains.Annotations;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using ServiceMetadataOption = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apimsg.ServiceMetadataOption;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options
{
   internal class MessageOptionServiceMetadata : MessageOption
   {
       private readonly ByteBufferOutputStream encodedBuffer = new ByteBufferOutputStream();

       public MessageOptionServiceMetadata([NotNull] ServiceMetadataOption serviceMetadataOption)
       {
           Precondition.ParameterNotNull(serviceMetadataOption, nameof(serviceMetadataOption));

           setType(4110);
           ServiceMetadataOption = serviceMetadataOption;
           // Encode runs only here, so later changes to the wrapped object are not reflected in
           // what streamOut writes.
           Encode();
       }

       public ServiceMetadataOption ServiceMetadataOption { get; private set; }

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
           BerEncoderUtil.Encode(encodedBuffer, ServiceMetadataOption);
           int numPaddingBytes = SystemUtilities.ComputeWordAlignedPaddingLength(encodedBuffer.Size);
           encodedBuffer.WritePadding(numPaddingBytes);
           // The padded size is divided by sizeof(int), which is 4, so 12 bytes give 3 words.
           setOptionDataNumWords(encodedBuffer.Size / sizeof (int));
       }

       private void Decode(ByteBufferInputStream bbis)
       {
           int start = bbis.Position;
           BerDecoderUtil.Decode(bbis, ServiceMetadataOption);
           // Skips the padding so the next option is read from the word after this one.
           bbis.Skip(start, optionDataNumWords() * 4);
       }
   }
}
