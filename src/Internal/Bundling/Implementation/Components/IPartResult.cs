/*
 * A part result with a settable long ResultId and a data string.
 */
namespace Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components
{
    internal interface IPartResult
    {
        long ResultId { get; set; }

        string GetDataString();
    }
}
