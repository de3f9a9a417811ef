/*
 * Resets an encodable object, then fills it from a BER byte stream by handing it to a universal
 * manipulator together with a blank top-level attribute descriptor.
 */
using System;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;


namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Decodes BER-encoded data from a stream into an encodable object.
    /// </summary>
    class BerDecoderUtil
    {
        public static void Decode(ByteBufferInputStream bbis, IEncodable encodeable)
        {
			Infrastructure.Utilities.Precondition.ParameterNotNull(encodeable, "encodeable");
			
            // Runs before decoding so the object starts from its reset state.
            encodeable.Reset();
			
			// Top-level descriptor: id 0, mode 0, empty name, signed, and no array information.
			AttributeInfo attrInfo = new AttributeInfo(0, 0, String.Empty, false, null, null); 
	        new BerDecoderUtilUniversalManipulator(bbis, false, attrInfo).manipulate(encodeable);
        }
    }
}
