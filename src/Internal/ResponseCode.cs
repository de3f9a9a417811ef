namespace Talrotrolp.Bravelor.Internal
{
    /// <summary>
    /// Result codes the topic manager gives its own DetailedResults; 0 is success.
    /// </summary>
    internal enum ResponseCode
    {
        NotAuthorized = -3,
        Unknown = -1,
        Success = 0,
        Unclassified = 1
    }
}
