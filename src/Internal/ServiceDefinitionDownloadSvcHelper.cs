/*
 * Builds and interprets the messages of the schema download service. It loads that service's own
 * schema from a resource, builds resolve and download requests from its Request type, and decodes
 * BER payloads into its Response type. A resolve response yields a ServiceDefinitionId and an
 * optional catalog id. Download responses arrive in chunks, which processDownloadResponse buffers
 * per context id until completeDownloadResponse joins and parses them into a ServiceDefinition.
 * The chunk buffer and the default-id counter are the only state shared between calls; the buffer
 * is guarded by mutex, and clearDownloadResponse drops a context's chunks without parsing them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.Internal.Compatibility.Utilities.Concurrent.Atomic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal;

internal class ServiceDefinitionDownloadSvcHelper : DownloadServiceHelper
{
    /// <summary>
    /// Seed for d_nextDefaultServiceId, whose values are handed to the parser through its default
    /// service id generator.
    /// </summary>
    private const uint BRAVELOR_RESERVED_SERVICEID_START = 0x80000000;

    /// <summary>
    /// Resource name of the schema describing this download service's own messages; the constructor
    /// fails if it cannot be loaded.
    /// </summary>
    private const string
        SVC_DEFINITION_DOWNLOAD_SVC_SCHEMA = "jaltetra.schemadownload";

    // Request/Response
    private static readonly Name
        REQUEST = Name.GetName("Request");

    private static readonly Name
        RESPONSE = Name.GetName("Response");

    // Resolve
    // Request
    private static readonly Name
        RESOLVE_REQUEST = Name.GetName("resolveRequest");

    private static readonly Name NAME = Name.GetName("name");

    private static readonly Name
        USER_AGENT = Name.GetName("userAgent");

    // Download
    // Request
    private static readonly Name
        DOWNLOAD_REQUEST = Name.GetName("downloadRequest");

    private static readonly Name
        OBJECT_NAME = Name.GetName("objectName");

    private static readonly Name
        TARGET_VERSION = Name.GetName("targetVersion");

    // Response
    private static readonly Name
        RESOLVE_INFORMATION = Name.GetName("resolveInformation");

    private static readonly Name VERSION = Name.GetName("version");

    private static readonly Name
        ServiceCatalogId = Name.GetName("serviceCatalogId");

    private static readonly Name FILEDATA = Name.GetName("fileData");

    private static readonly Name
        FILEDATA_CHUNK_NUMBER = Name.GetName("chunkNumber");

    private static readonly Name
        FILEDATA_CHUNK_TOTAL_NUMBER = Name.GetName("chunkTotalNumber");

    private static readonly Name
        SCHEMA_DATA = Name.GetName("data");

    private readonly object
        mutex = new(); // Guards d_pendingSchemaDataMap

    private readonly Logger logger;

    private readonly SchemaElementDefinitionImpl d_request;
    private readonly SchemaElementDefinitionImpl d_response;

    /// <summary>
    /// Shared by every completeDownloadResponse call on this instance, so its values keep rising
    /// across downloads and never restart for a new context.
    /// </summary>
    private readonly JaltetraAtomicInteger d_nextDefaultServiceId;
    /// <summary>
    /// Chunk buffers keyed by download context id. processDownloadResponse adds entries, and
    /// completeDownloadResponse or clearDownloadResponse removes them.
    /// </summary>
    private readonly Dictionary<long, List<byte[]>> d_pendingSchemaDataMap;

    public ServiceDefinitionDownloadSvcHelper(
        LoggerCreator loggerCreator)
    {
        logger = loggerCreator.Create(nameof(ServiceDefinitionDownloadSvcHelper));
        var definition =
            ServiceDefinitionResourceLoader.parseSvcDefinitionFromResource(
                SVC_DEFINITION_DOWNLOAD_SVC_SCHEMA, false, false);

        // Without this schema the helper cannot build or decode any message, so construction fails
        // with IOException instead of leaving d_request and d_response unset.
        if (definition == null)
        {
            logger.Error("Failed to load schema for Service Definition " +
                         "download service", null);

            throw new IOException("Failed to load schema for Service " +
                                  "Definition download service");
        }
        else
        {
            logger.Verbose("Loaded {0}", SVC_DEFINITION_DOWNLOAD_SVC_SCHEMA,
                null);
        }

        var svcSchema = definition.Schema();
        // Both types are looked up by the names Request and Response, and every request or
        // response built later starts from these definitions.
        var request = svcSchema.getTypeDefinitionImpl(REQUEST);
        var response = svcSchema.getTypeDefinitionImpl(RESPONSE);

        // Create default instance of request and response types
        d_request = new SchemaElementDefinitionImpl(request);
        d_response = new SchemaElementDefinitionImpl(response);

        d_pendingSchemaDataMap = new Dictionary<long, List<byte[]>>();

        // Default service id generator
        d_nextDefaultServiceId =
            new JaltetraAtomicInteger(BRAVELOR_RESERVED_SERVICEID_START);
    }

    // DownloadSvcHelper
    public override IEncodable createResolveServiceRequest(string serviceName)
    {
        logger.Verbose("serviceName = {0}", serviceName, null);
        IEncodable retVal = null;

        // Schema mismatches are caught and logged. The caller then gets null rather than an
        // exception when the Request type is not a choice or lacks these fields.
        try
        {
            // Request(Choice):  Name
            var requestElement = (ElementImplChoice)ElementImplFactory
                .createField(d_request, false);

            // RequestSingle(Sequence)
            var requestSingle =
                requestElement.GetElement(RESOLVE_REQUEST);

            // The service name and a fixed user-agent string are the two fields filled on the
            // resolveRequest branch.
            requestSingle.SetElement(NAME, serviceName);
            requestSingle.SetElement(USER_AGENT, "Library:dotnet");

            retVal = requestElement;
        }
        catch (InvalidCastException e)
        {
            logger.Error("Bad Schema for Service Definition dload svc" +
                         " - request is not a choice", e);
        }
        catch (NotFoundException e)
        {
            logger.Error("Bad Schema for Service Definition dload svc" +
                         " - no resolve request", e);
        }
        catch (InvalidConversionException e)
        {
            logger.Error("Bad Schema for Service Definition dload svc" +
                         " - could not set resolve request parameters", e);
        }

        return retVal;
    }

    // DownloadSvcHelper
    public override IEncodable createDownloadSchemaRequest(
        ServiceDefinitionId svcDefinitionId)
    {
        logger.Verbose("serviceDefinitionId = {0}", svcDefinitionId, null);
        IEncodable retVal = null;

        try
        {
            // Request(Choice):  Name
            var requestElement = (ElementImplChoice)ElementImplFactory
                .createField(d_request, false);

            // RequestSingle(Sequence)
            var requestSingle =
                requestElement.GetElement(DOWNLOAD_REQUEST);

            // The target version is taken from the id as is, which is the empty string for an id
            // built from a name only.
            requestSingle.SetElement(OBJECT_NAME,
                svcDefinitionId.svcDefinitionName());

            requestSingle.SetElement(TARGET_VERSION,
                svcDefinitionId.svcDefinitionVersion());

            retVal = requestElement;
        }
        catch (InvalidCastException e)
        {
            logger.Error("Bad Schema for Service Definition dload svc" +
                         " - request is not a choice", e);
        }
        catch (NotFoundException e)
        {
            logger.Error("Bad Schema for Service Definition dload svc" +
                         " - no download request", e);
        }
        catch (InvalidConversionException e)
        {
            logger.Error("Bad Schema for Service Definition dload svc" +
                         " - could not set download request parameters", e);
        }

        return retVal;
    }

    // DownloadSvcHelper
    public override ElementImpl
        parseResponse(MessageProlog prolog, ByteBuffer payload)
    {
        // Unlike the request builders, this catches nothing, so cast or decoding errors reach the
        // caller.
        var stream = new ByteBufferInputStream(payload);

        var response = (ElementImplChoice)ElementImplFactory
            .createField(d_response, true);

        BerDecoderUtil.Decode(stream, response);

        return response;
    }

    // DownloadSvcHelper
    public override System.Tuple<ServiceDefinitionId, uint?>
        processResolveResponse(ElementImpl resolveResponse)
    {
        ServiceDefinitionId svcDefId = null;
        uint? serviceCatalogId = null;

        // svcDefId and serviceCatalogId are only assigned after the name and version reads
        // succeed, so any of the three caught exceptions leaves both tuple items null. Only the
        // first resolveInformation entry is read.
        try
        {
            // Get resolveInformation
            var resolveInformationElement =
                resolveResponse.GetElement(RESOLVE_INFORMATION);

            // Just the first one
            var resolveInformation =
                resolveInformationElement.GetValueAsElement(0);
            var schemaName =
                resolveInformation.GetElementAsString(OBJECT_NAME);

            var schemaVersion =
                resolveInformation.GetElementAsString(VERSION);

            // serviceCatalogId is optional. When it is absent, the second tuple item stays null
            // while the definition id is still returned.
            if (resolveInformation.HasElement(ServiceCatalogId))
                serviceCatalogId =
                    (uint)resolveInformation.GetElementAsInt32(ServiceCatalogId);

            svcDefId = new ServiceDefinitionId(
                schemaName, schemaVersion);
        }
        catch (Exception e) when (e is NotFoundException)
        {
            logger.Warning("Bad schema resolve response", e);
        }
        catch (Exception e) when (e is InvalidConversionException)
        {
            logger.Warning("Bad schema resolve response conversion error", e);
        }
        catch (Exception e) when (e is IndexOutOfRangeException)
        {
            logger.Warning("Bad schema resolve response no schemas in resolve"
                           + " response", e);
        }

        return new System.Tuple<ServiceDefinitionId, uint?>(svcDefId, serviceCatalogId);
    }

    // DownloadSvcHelper
    public override int processDownloadResponse(
        long contextId,
        ElementImpl downloadResponse)
    {
        // Return codes: 1 means more chunks are expected, 0 that this was the last chunk, -1 a
        // missing field and -2 a field of the wrong type. With chunkTotalNumber 3, chunks 0 and 1
        // return 1 and chunk 2 returns 0.
        try
        {
            // Get fileData
            var fileData = downloadResponse.GetElement(FILEDATA);
            var thisChunkNumber =
                fileData.GetElementAsInt32(FILEDATA_CHUNK_NUMBER);

            var totalChunks =
                fileData.GetElementAsInt32(FILEDATA_CHUNK_TOTAL_NUMBER);

            // Use contextId -- can be multiple downloads
            // Synchronize accesses to d_pendingSchemaDataMap
            lock (mutex)
            {
                List<byte[]> pendingChunks;
                // Chunk 0 always starts a fresh list and discards anything buffered for the
                // context, so a restarted download does not mix with an older one. Later chunks
                // are appended in arrival order; chunkNumber is not used to place them.
                if (!d_pendingSchemaDataMap.TryGetValue(contextId, out pendingChunks) || thisChunkNumber == 0)
                {
                    pendingChunks = new List<byte[]>();
                    d_pendingSchemaDataMap[contextId] = pendingChunks;
                }

                pendingChunks.Add(fileData.GetElementAsBytes(SCHEMA_DATA));
            }

            // Decided from the two numbers alone, outside the lock. Any chunk number at or beyond
            // totalChunks - 1 counts as the last.
            return thisChunkNumber < totalChunks - 1
                ? 1
                : 0;
        }
        catch (NotFoundException e)
        {
            logger.Verbose("Bad schema download response", e);
            return -1;
        }
        catch (InvalidConversionException e)
        {
            logger.Verbose("Failed to get file data", e);
            return -2;
        }
    }

    // DownloadSvcHelper
    public override ServiceDefinition
        completeDownloadResponse(long contextId)
    {
        List<byte[]> pendingChunks;

        // Synchronize accesses to d_pendingSchemaDataMap
        lock (mutex)
        {
            // Move to local variable
            d_pendingSchemaDataMap.TryGetValue(contextId, out pendingChunks);
            // Taking the list out and removing the entry under the same lock means only one caller
            // gets the chunks; a second completion for the same context finds nothing and returns
            // null.
            d_pendingSchemaDataMap.Remove(contextId);
        }

        // Null when no chunk was ever recorded for the context, or when it was already completed
        // or cleared.
        if (pendingChunks == null)
            return null;

        // Combine all chunks
        var totalBytes = 0;
        // Two passes: first size the output, then copy each chunk at its running offset. For
        // example, chunks of 4000, 4000 and 1200 bytes give a 9200-byte array filled at offsets 0,
        // 4000 and 8000.
        for (var i = 0; i < pendingChunks.Count; ++i)
        {
            totalBytes += pendingChunks[i].Length;
        }

        var combinedOutput = new byte[totalBytes];
        var currentPos = 0;

        for (var j = 0; j < pendingChunks.Count; ++j)
        {
            var buffer = pendingChunks[j];
            System.Array.Copy(buffer, 0, combinedOutput, currentPos, buffer.Length);
            currentPos += buffer.Length;
        }

        var stream =
            new ByteBufferInputStream(ByteBuffer.Wrap(combinedOutput));

        try
        {
            // The generator lambda gives the parser values taken from d_nextDefaultServiceId
            // through incrementAndGet. Any exception from parsing is logged and turned into a null
            // result.
            return ServiceDefinitionParser.parseServiceDefinition(
                stream, new ServiceDefinitionParser.DefaultServiceIdGenerator(() => (uint)d_nextDefaultServiceId.incrementAndGet()), true);
        }
        catch (Exception e)
        {
            logger.Error("Failed to parse schema", e);
        }

        return null;
    }

    // DownloadSvcHelper
    public override void clearDownloadResponse(long contextId)
    {
        // Synchronize accesses to d_pendingSchemaDataMap
        lock (mutex)
        {
            // Dictionary.Remove returns false for a missing key, so this may be called whether or
            // not any chunks arrived.
            d_pendingSchemaDataMap.Remove(contextId);
        }
    }
}
