/*
 * Wraps the two-attribute catalog and permission object as a type 24 option and keeps a cached BER
 * encoding of it, padded to whole words. Each constructor re-encodes, and so does each property
 * change that alters a value, so the data word count matches the cached bytes that streamOut
 * writes. Decoding, whether from a RawOption or a stream, copies the received data bytes into the
 * cache and decodes them into the attributes.
 */
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Options.ServiceIdentification
{
    internal class ServiceIdentificationOption : MessageOption
    {
        private readonly EncodableServiceIdentificationOption encodableOption = new EncodableServiceIdentificationOption();

        private readonly ByteBufferOutputStream encodedBuffer = new ByteBufferOutputStream();
                
        public ServiceIdentificationOption()
        {
            setType(24);
            Encode();
        }

        public ServiceIdentificationOption(uint serviceCatalogId, int? permissionId = null)
        {
            // The uint is cast to int for storage and cast back by ServiceCatalogId, so the bits
            // round trip.
            encodableOption.CatalogId = (int) serviceCatalogId;
            encodableOption.PermissionId = permissionId;
            setType(24);
            Encode();
        }

        /// <summary>
        /// The type is fixed at 24 whatever the raw option declares, while its word count is kept.
        /// </summary>
        public ServiceIdentificationOption(RawOption rawOption)
            : base(24, rawOption.optionDataNumWords())
        {            
            Decode(rawOption.data());
        }

        public uint ServiceCatalogId
        {
            get { return (uint) encodableOption.CatalogId; }
            set
            {
                bool shouldEncode = value != encodableOption.CatalogId;
                encodableOption.CatalogId = (int) value;

                if (shouldEncode)
                {
                    Encode();
                }
            }
        }

        public int? PermissionId
        {
            get { return encodableOption.PermissionId; }
            set
            {
                if (value != encodableOption.PermissionId)
                {
                    encodableOption.PermissionId = value;
                    Encode();
                }
            }
        }
        

        public override void streamOut(ByteBufferOutputStream bbos)
        {
            base.streamOut(bbos);   
            bbos.WriteBytes(encodedBuffer);        
        }

        public override void streamIn(ByteBufferInputStream bbis)
        {
            base.streamIn(bbis);
            var buf = new byte[optionDataNumWords() * 4];
            bbis.Read(buf);
            Decode(buf);
        }

        private void Encode()
        {
            encodedBuffer.Clear();
            BerEncoderUtil.Encode(encodedBuffer, encodableOption);
            // A 5-byte encoding leaves a remainder of 1, so 3 zero bytes are added to reach 8
            // bytes, or 2 words.
            int num_padding = encodedBuffer.Size % 4;
            if (num_padding > 0)
            {
                num_padding = 4 - num_padding;
                var padding = new byte[num_padding];
                encodedBuffer.WriteBytes(padding);
            }
            setOptionDataNumWords(encodedBuffer.Size / 4);
        }

        private void Decode(byte[] buf)
        {
            encodedBuffer.Clear();
            // The received bytes, padding included, are kept as the cache, so streamOut sends them
            // back unchanged.
            encodedBuffer.WriteBytes(buf);
            BerDecoderUtil.Decode(new ByteBufferInputStream(ByteBuffer.Wrap(buf)), encodableOption);            
        }
    }
}
