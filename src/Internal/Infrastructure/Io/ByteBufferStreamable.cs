namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    /// <summary>
    /// Represents a type that can be streamed into or out of a byte buffer.
    /// </summary>
    interface ByteBufferStreamable
    {
        /// <summary>
        /// Encodes the object into the byte buffer output stream.
        /// </summary>
        /// <param name="bbos">The byte buffer output stream the object is to encode into.</param>
        void streamOut(ByteBufferOutputStream bbos);

        /// <summary>
        /// Decodes into this object from the byte buffer input stream.
        /// </summary>
        /// <param name="bbis">The byte buffer input stream from which to decode.</param>
        void streamIn(ByteBufferInputStream bbis);
    }
}
