namespace Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable
{
    /// <summary>
    /// Status returned by the IEncodableSequence access and manipulate members; 0 is success.
    /// </summary>
    internal static class Error
    {
        public const int NONE = 0;
    }
}
