/*
 * Builds the BER-encoded GetPlatformConfig request for the APINI service and turns its reply into
 * a list of server addresses. CreateApiniServiceRequest produces the prolog and payload.
 * HandleApinisvcResponse checks the transport result, decodes the reply, and takes the XML body of
 * the first config file. It then deserializes that XML into a Configuration whose playlist
 * GetAddressesFromPlaylist flattens. Each failure is logged with the request guid and raised as an
 * exception; only a transport timeout becomes a TimeoutException, and a successful call never
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrotrolp.Bravelor.Internal.Bundling.Implementation.Components;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc;
using Talrotrolp.Bravelor.Internal.Infrastructure.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Xml;
using Talrotrolp.Bravelor.Internal.Logging;
using Logger = Talrotrolp.Bravelor.Internal.Logging.Logger;
using Talrotrolp.Bravelor.Internal.Platform.Interfaces;
using Talrotrolp.Bravelor.Internal.Requests;
using JetBrains.Annotations;
using PlatformConfigResponse = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc.PlatformConfigResponse;

namespace Talrotrolp.Bravelor.Internal.ZeroFootprint
{
    // Class for communicating with APINISVC.
    // Retrieve ZFP options from APINI.
    internal class ApinisvcAdapter : IApinisvcAdapter
    {
      public const string SdkSoftwareType = "8";
      public const string AreaAProfile = "areaa";
      /// <summary>
      /// Sent as the host info text: two lines, swtype and profile, built from the two constants
      /// above.
      /// </summary>
      public const string SdkHostInfo = "swtype = " + SdkSoftwareType + "\nprofile = " + AreaAProfile;

      private readonly Logger logger = LoggerCreator.CreateUnscoped(nameof(ApinisvcAdapter));
      private readonly IEncodableCodec codec;
      private readonly IXmlDeserializer xmlDeserializer;


      public ApinisvcAdapter(IEncodableCodec berCodec, IXmlDeserializer xmlDeserializer)
      {
        codec = berCodec;
        this.xmlDeserializer = xmlDeserializer;
      }

      // Go through the playlist and get all the hosts for bravelor
      // sorted by priority and bounded by maximum number of connections
      public static List<SessionOptions.ServerAddress> GetAddressesFromPlaylist (IReadOnlyList<HostGroup> playlist)
      {
        // A null or empty playlist yields an empty list rather than an exception.
        var addresses = new List<SessionOptions.ServerAddress>();
        if (playlist == null || playlist.Count == 0) {
          return addresses;
        }

        // Groups are appended in playlist order, and sorting and the connection cap apply within
        // each group only. Example: hosts with priorities 2, 0, 1 and MaxNumConnections 2 give the
        // hosts with priority 0 and 1.
        foreach (HostGroup hostg in playlist) {
          if (hostg.Host == null) {
            continue;
          }

          // copy the list for sorting
          var hosts = hostg.Host.ToList();
          // Sorts by ascending priority. List.Sort is not stable, so hosts of equal priority may
          // come out in any order.
          hosts.Sort((a, b) => a.Priority.CompareTo(b.Priority));

          int maxNum = hostg.MaxNumConnections;
          // A negative maximum means no limit. A zero maximum yields no hosts from this group.
          if (maxNum < 0) {
            // no max: get all
            maxNum = int.MaxValue;
          }

          // maxNum could still be too large for the array size
          int length = Math.Min(maxNum, hosts.Count);

          var tophosts = hosts.Take(length);
          addresses.AddRange(tophosts.Select(host => new SessionOptions.ServerAddress(host.Hostname, (int) host.Port)));
        }  // foreach host group

        return addresses;
      }

      public PlaylistDownloadRequest CreateApiniServiceRequest(string taskName)
      {
        var request = new Infrastructure.Messages.Apinisvc.Request();
        GetPlatformConfigRequest msg = request.MakeGetPlatformConfig();
        string ver = VersionInfoImpl.versionIdentifier();
        msg.SetPlatfver(ver);
        msg.SetTaskname(taskName);
        msg.SetHostinfo(SdkHostInfo);

        ByteBufferOutputStream os = codec.EncodeRequest(request);
        var prolog = CreateMessageProlog();
        // The encoded size goes into PayloadNumBytes so the prolog describes the payload that
        // travels with it.
        prolog.PayloadNumBytes = os.Size;

        return new PlaylistDownloadRequest(prolog, os);
      }

      public List<SessionOptions.ServerAddress> HandleApinisvcResponse(ApinisvcResponse apiniResponse)
      {
        Precondition.ParameterNotNull(apiniResponse, nameof(apiniResponse));

        var result = apiniResponse.Result;
        var payload = apiniResponse.Payload;
        var guid = apiniResponse.Guid;

        // A timeout is raised as TimeoutException, kept apart from other failures, and
        // ZfpOptionsGenerator retries only that type.
        if (result == PlatformProxy.RequestResult.TIMEOUT)
        {
          logger.Error($"{"Apinisvc request timed out."} RequestId: {guid}.");
          throw new TimeoutException("Apinisvc request timed out.");
        }

        // Any other non-success result becomes a plain Exception.
        if (result != PlatformProxy.RequestResult.SUCCESS)
        {
          string errorMsg = $"Unexpected response type : {result}.";
          logger.Error($"{errorMsg} RequestId: {guid}.");
          throw new Exception(errorMsg);
        }

        Response response;
        try
        {
          response = codec.DecodeRequest<Response>(payload);
        }
        catch (Infrastructure.Exceptions.EncodingErrorException e)
        {
          logger.Error($"{"Failed to decode response from APINI."} RequestId: {guid}.", e);
          throw new Exception("Failed to decode response from APINI.", e);
        }

        // A reply that decodes successfully can still carry a service error, and that error's
        // message becomes the exception text.
        if (response.IsError())
        {
          string errMsg = response.Error().errorMsg();
          logger.Error($"{errMsg} RequestId: {guid}.");
          throw new Exception(errMsg);
        }

        logger.Info($"Call to Apinisvc was successful with RequestId {guid}.");
        PlatformConfigResponse config = response.PlatformConfig();

        return GetAddressesFromConfig(config, guid);
      }

      /// <summary>
      /// Marks the message as a client request with a BER payload and adds a trace-parameters
      /// option. PayloadNumBytes is left for the caller to fill.
      /// </summary>
      private static MessageProlog CreateMessageProlog()
      {
        const uint serviceCode = 126U;
        var prolog = new MessageProlog
        {
          MessageType = MessageType.CLIENTREQUEST,
          ServiceCode = serviceCode,
          PayloadEncoding = Encoding.BER
        };
        prolog.AppendOption(new Infrastructure.Messages.Options.MessageOptionAddTraceParameters());
        return prolog;
      }

      private List<SessionOptions.ServerAddress> GetAddressesFromConfig(PlatformConfigResponse config,
        [CanBeNull] RequestGuid guid)
      {
        if (config == null)
        {
          logger.Error($"{"Apinisvc response does not have a PlatformConfigResponse."} RequestId: {guid}.");
          throw new Exception("Apinisvc response does not have a PlatformConfigResponse.");
        }

        // Only the first file is read; any others are ignored.
        if (config.files() == null || config.files().Count == 0)
        {
          logger.Error($"{"Apinisvc response does not provide a config file"} RequestId: {guid}.");
          throw new Exception("Apinisvc response does not provide a config file");
        }

        string xmlConfig = config.files().First().body();

        // The XML is logged at debug level before the emptiness check, so an empty body also
        // appears in the log.
        logger.Debug($"Apinisvc response XML: {Environment.NewLine}{xmlConfig}.");

        if (string.IsNullOrEmpty(xmlConfig))
        {
          logger.Error($"{"Apinisvc response provided an empty XML configuration" } RequestId: {guid}.");
          throw new Exception("Apinisvc response provided an empty XML configuration");
        }

        return DeserializePlaylistFromXml(xmlConfig, guid);
      }

      private List<SessionOptions.ServerAddress> DeserializePlaylistFromXml(string xml, [CanBeNull] RequestGuid guid)
      {
        Configuration result;
        try
        {
          result = xmlDeserializer.Deserialize<Configuration>(xml);
        }
        catch (XmlDeserializationException e)
        {
          logger.Error($"{"Failed to deserialize XML from APINI service response."} RequestId: {guid}.", e);
          throw new Exception("Failed to deserialize XML from APINI service response.", e);
        }

        // Logs the deserialized configuration through its ToString.
        logger.Info($"{result}");

        List<SessionOptions.ServerAddress> addresses = GetAddressesFromPlaylist(result.Playlist);
        // Groups with no hosts or a zero cap can leave the list empty, and that case is treated as
        // a failure.
        if (addresses.Count == 0)
        {
          logger.Error(
            $"{"Failed to get ZFP options. No usable ZFP options found."} RequestId: {guid}.");

          throw new Exception("Failed to get ZFP options. No usable ZFP options found.");
        }

        return addresses;
      }
    }
}
