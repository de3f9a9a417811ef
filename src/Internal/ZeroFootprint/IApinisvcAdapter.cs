/*
 * Declares both ends of one exchange: building a playlist download request for a named task, and
 * turning the response into a list of session server addresses.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Talrotrolp.Bravelor.Internal.ZeroFootprint
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global",
        Justification = "Class is used in the productive code.")]
    internal interface IApinisvcAdapter
    {
        PlaylistDownloadRequest CreateApiniServiceRequest(string taskName);

        List<SessionOptions.ServerAddress> HandleApinisvcResponse(ApinisvcResponse response);
    }
}
