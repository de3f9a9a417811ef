namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// Stored as one byte. MULTIPART is used when the payload length is not known before sending.
    /// </summary>
    public enum Encoding : byte { 
        STRUCT           = 0, // Prototype legacy Struct Encoding
        XML              = 1, // XML Encoding for misc userland payload
        BER              = 2, // BER Encoding for ASN-1
        API_SELF_DESCRIBING = 3, // BAS self describing encoding for API messages
        MULTIPART        = 4  // Used when don't know length up front (XML header/trailer)
    }
}
