/*
 * Builds requests for, and decodes replies from, the service that resolves a service name to a
 * definition id and downloads that definition. The constructor loads the download service's own
 * definition from bundled resources and derives request and response element definitions from it.
 * The create methods fill a choice element made from the request definition, and parseResponse
 * decodes a BER payload into a choice made from the response definition. Downloaded definitions
 * arrive in chunks: processSchemaDowloadResponse appends each chunk's bytes to a per-context list
 * in a shared table, and completeSchemaDownloadResponse removes that list, joins it and parses the
 * result, so it must be called after the last chunk is recorded.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.IO;

using Talrotrolp.Bravelor;

using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.msg;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Helper class for connecting to and using the Service Definition downloading service
    /// </summary>
    internal class SvcDefinitionDownloadSvcHelper
    {
        //Define helper classes for handling download callbacks
        public interface ResolveServiceCb
        {
            void handleResolveResponse(string resolvedServiceName, SvcDefinitionId svcDefinitionId);
        }

        public interface SvcDefinitionDownloadCb
        {
            void handleSvcDefinitionDownloadResponse(SvcDefinition svcDefinition);
        }

        //Schema for the Service Definition download service
        private const string SVC_DEFINITION_DOWNLOAD_SVC_SCHEMA = "jaltetra.schemadownload_1.0.0.0";
        //Name of the user agent used by the API
        private const string userAgentName = "C#API";

        //Status codes returned from a schema download
        public const int DOWNLOAD_COMPLETE = 0; //Schema download is completed
        /// <summary>
        /// Callers compare the result of processSchemaDowloadResponse with these two values; that
        /// method also returns -1 and -2 on failure, which match neither.
        /// </summary>
        public const int DOWNLOAD_PENDING = 1;  //Schema chunk downloaded, more data pending

        //Logger
        private static readonly Logger s_logger = Logger.getLogger(typeof(SchemaTypeDefinition).FullName);

        //Service Definition Download Service Definition
        private SvcDefinition d_svcDefinitionDownloadSvcDefinition = null;

        //Service Definition Download Service request and response types
        private SchemaElementDefinitionImpl d_request = null;
        /// <summary>
        /// Both are built once in the constructor and shared by every request this helper creates
        /// and every response it decodes.
        /// </summary>
        private SchemaElementDefinitionImpl d_response = null;

        //Map of service contextId to service schema payloads
        private Hashtable d_pendingSchemaDataMap = null;

        //Name constants

        //Schema Names
        private static readonly Name REQUEST = Name.GetName("Request");
        private static readonly Name RESPONSE = Name.GetName("Response");

        //Request Names
        private static readonly Name RESOLVE_REQUEST = Name.GetName("resolveRequest");
        /// <summary>
        /// Names of the two request alternatives; each create method fills exactly one of them in a
        /// fresh request choice.
        /// </summary>
        private static readonly Name DOWNLOAD_REQUEST = Name.GetName("downloadRequest");

        /// <summary>
        /// Fields set in a resolve request: the service name passed in and the fixed user agent
        /// string.
        /// </summary>
        private static readonly Name NAME = Name.GetName("name");
        private static readonly Name USER_AGENT = Name.GetName("userAgent");

        /// <summary>
        /// Fields set in a download request, taken from the name and version of a SvcDefinitionId.
        /// </summary>
        private static readonly Name OBJECT_NAME = Name.GetName("objectName");
        private static readonly Name TARGET_VERSION = Name.GetName("targetVersion");

        //Response Names
        public static readonly Name RESOLVE_RESPONSE = Name.GetName("resolveResponse");
        /// <summary>
        /// These are public, unlike the request names, so code outside this class can compare them
        /// against a decoded response before picking the matching process method.
        /// </summary>
        public static readonly Name DOWNLOAD_RESPONSE = Name.GetName("downloadResponse");
        public static readonly Name ERROR_RESPONSE = Name.GetName("errorResponse");

        /// <summary>
        /// Read from a resolve response: a list whose first entry holds objectName and version.
        /// </summary>
        private static readonly Name RESOLVE_INFORMATION = Name.GetName("resolveInformation");

        private static readonly Name VERSION = Name.GetName("version");

        /// <summary>
        /// Read from a download response: fileData holds one chunk's bytes under data, together
        /// with its chunkNumber and the chunkTotalNumber.
        /// </summary>
        private static readonly Name FILEDATA = Name.GetName("fileData");
        private static readonly Name FILEDATA_CHUNK_NUMBER = Name.GetName("chunkNumber");
        private static readonly Name FILEDATA_CHUNK_TOTAL_NUMBER = Name.GetName("chunkTotalNumber");
        private static readonly Name SCHEMA_DATA = Name.GetName("data");

        /// <summary>
        /// A null result from the resource loader ends construction with IOException, so no helper
        /// exists without the download service definition.
        /// </summary>
        public SvcDefinitionDownloadSvcHelper()
        {
            //Load the schema for the download service
            d_svcDefinitionDownloadSvcDefinition =
                         SvcDefinitionResourceLoader.parseSvcDefinitionFromResource(SVC_DEFINITION_DOWNLOAD_SVC_SCHEMA);

            if (d_svcDefinitionDownloadSvcDefinition == null)
            {
                s_logger.error("Failed to load schema for Service Definition dload service");
                throw new IOException("Failed to load schema for Service Definition download service!");
            }

            //Request and response to the schema download service
            SchemaImpl schema = d_svcDefinitionDownloadSvcDefinition.Schema();
            SchemaTypeDefinitionImpl requestType = schema.getTypeDefinitionImpl(REQUEST);
            SchemaTypeDefinitionImpl responseType = schema.getTypeDefinitionImpl(RESPONSE);

            d_request = new SchemaElementDefinitionImpl(REQUEST.ToString(), 0, requestType, 1, 1);
            d_response = new SchemaElementDefinitionImpl(RESPONSE.ToString(), 0, responseType, 1, 1);

            // Keyed by the context id passed to the download methods; each value is an ArrayList
            // of byte arrays, one per chunk received so far. Every access in this class holds
            // lock(this).
            d_pendingSchemaDataMap = new Hashtable();
        }

        /// <summary>
        /// Create a resolve service request
        /// </summary>
        /// <param name="serviceName">URI for the service to resolve</param>
        /// <returns>Resolve service request or null if there is a format error</returns>
        public Encodeable createResolveServiceRequest(string serviceName)
        {
            // Stays null unless every step succeeds, so a schema that lacks the choice, the
            // alternative or a settable field yields null after a logged error.
            Encodeable request = null;
            try
            {
                // The cast throws InvalidCastException if the request type is not a choice; the
                // first catch below handles it.
                ElementImplChoice choice = (ElementImplChoice)ElementImplFactory.createField(d_request, false);

                Element resolveRequest = choice.GetElement(RESOLVE_REQUEST);
                resolveRequest.SetElement(NAME, serviceName);
                resolveRequest.SetElement(USER_AGENT, userAgentName);

                request = choice;
            }
            catch (System.InvalidCastException)
            {
                s_logger.error("Bad Schema for Service Definition dload svc - request is not a choice");
            }
            catch (NotFoundException)
            {
                s_logger.error("Bad Schema for Service Definition dload svc - no resolve request");
            }
            catch (InvalidConversionException)
            {
                s_logger.error("Bad Schema for Service Definition dload svc - " +
                                  "could not set resolve request parameters");
            }

            return request;
        }

        /// <summary>
        /// Create a download schema download request
        /// </summary>
        /// <param name="svcDefinitionId">Name and Version of service definition to
        ///                         download</param>
        /// <returns>schema download request or null if there is a format error</returns>
        public Encodeable createDownloadSchemaRequest(SvcDefinitionId svcDefinitionId)
        {
            // Same shape as the resolve request: null is returned after a logged error if any step
            // fails.
            Encodeable request = null;
            try
            {
                ElementImplChoice choice = (ElementImplChoice)ElementImplFactory.createField(d_request, false);

                Element resolveRequest = choice.GetElement(DOWNLOAD_REQUEST);
                // Fills the downloadRequest alternative with the id's name and version, which
                // together name the definition to fetch.
                resolveRequest.SetElement(OBJECT_NAME, svcDefinitionId.svcDefinitionName());
                resolveRequest.SetElement(TARGET_VERSION, svcDefinitionId.svcDefinitionVersion());

                request = choice;
            }
            catch (System.InvalidCastException)
            {
                s_logger.error("Bad Schema for Service Definition dload svc - request is not a choice");
            }
            catch (NotFoundException)
            {
                s_logger.error("Bad Schema for Service Definition dload svc - no download request");
            }
            catch (InvalidConversionException)
            {
                s_logger.error("Bad Schema for Service Definition dload svc - " +
                                  "could not set download request parameters");
            }
            return request;
        }

        /// <summary>
        /// Parse the service definition download service response
        /// </summary>
        /// <param name="payload">Response payload from service</param>
        /// <returns>the parsed response</returns>
        internal ElementImpl parseResponse(MessageProlog prolog, ByteBuffer payload)
        {
            // There is no exception handling here, so a decode failure propagates to the caller.
            ByteBufferInputStream inputStream = new ByteBufferInputStream(payload);

            ElementImplChoice response = (ElementImplChoice) ElementImplFactory.createField(d_response, true);

            BerDecoderUtil.decode(inputStream, response);

            return response;
        }

        /// <summary>
        /// Extract the service name/version from a resolve response
        /// </summary>
        /// <param name="resolveResponse">a resolve response</param>
        /// <returns>the service name and version</returns>
        public SvcDefinitionId processResolveResponse(ElementImpl resolveResponse)
        {
            SvcDefinitionId svcDefinitionId = null;

            try
            {
                // Name and version come from the first entry of resolveInformation and any further
                // entries are ignored; a reply with no entries falls into the
                // IndexOutOfRangeException catch and yields null.
                Element resolveInformation = resolveResponse.GetElement(RESOLVE_INFORMATION);
                Element schemaElement = resolveInformation.GetValueAsElement(0);

                string name = schemaElement.GetElementAsString(OBJECT_NAME);
                string version = schemaElement.GetElementAsString(VERSION);

                svcDefinitionId = new SvcDefinitionId(name, version);
            }
            catch (NotFoundException f)
            {
                s_logger.log(TraceLevel.Warning, "Bad schema resolve response", f);
            }
            catch (InvalidConversionException f)
            {
                s_logger.log(TraceLevel.Warning, "Bad schema resolve response conversion error", f);
            }
            catch (System.IndexOutOfRangeException f)
            {
                s_logger.log(TraceLevel.Warning, "Bad schema resolve response no schemas in resolve response", f);
            }

            return svcDefinitionId;
        }

        /// <summary>
        /// Records one chunk of a downloaded definition for contextId and reports whether more are
        /// expected. Returns DOWNLOAD_COMPLETE, DOWNLOAD_PENDING, -1 if a field is missing or -2 if
        /// a value can't be converted; on failure any entry for contextId stays in the table until
        /// completeSchemaDownloadResponse removes it.
        /// </summary>
        internal int processSchemaDowloadResponse(long contextId, ElementImpl downloadResponse)
        {
            int downloadStatus = DOWNLOAD_COMPLETE;

            try
            {
                Element fileData = downloadResponse.GetElement(FILEDATA);

                int thisChunk = fileData.GetElementAsInt32(FILEDATA_CHUNK_NUMBER);
                int numChunks = fileData.GetElementAsInt32(FILEDATA_CHUNK_TOTAL_NUMBER);

                long serviceContextId = contextId;
                ArrayList data = null;

                lock(this) 
                {
                    // The first chunk for a context creates its list; later chunks append to it.
                    data = ((ArrayList)d_pendingSchemaDataMap[serviceContextId]);
                    if (data == null)
                    {
                        data = new ArrayList();
                        d_pendingSchemaDataMap.Add(serviceContextId, data);
                    }

                    // Chunks are stored in arrival order; chunkNumber is used only for the
                    // completion test below, not to place the bytes.
                    data.Add(fileData.GetElementAsBytes(SCHEMA_DATA));
                }
                
                // Chunks count from zero: with chunkTotalNumber 3, chunks 0 and 1 give
                // DOWNLOAD_PENDING and chunk 2 gives DOWNLOAD_COMPLETE. A total of 0 or 1 makes
                // the first chunk complete.
                if (thisChunk >= numChunks - 1)
                {
                    downloadStatus = DOWNLOAD_COMPLETE;
                }
                else
                {
                    downloadStatus = DOWNLOAD_PENDING;
                }
            }
            catch (NotFoundException e)
            {
                s_logger.log(TraceLevel.Verbose, "Bad schema download response", e);
                downloadStatus = -1;
            }
            catch (InvalidConversionException e)
            {
                s_logger.log(TraceLevel.Verbose, "Failed to get file data", e);
                downloadStatus = -2;
            }

            return downloadStatus;
        }

        /// <summary>
        /// Takes the chunks recorded for contextId, joins them and parses them as a service
        /// definition. The entry is removed before parsing, so a second call for the same context,
        /// or a call for a context with no chunks, returns null, as does a parse failure.
        /// </summary>
        public SvcDefinition completeSchemaDownloadResponse(long contextId)
        {
            long serviceContextId = contextId;

            ArrayList data = null;

            lock(this)
            {
                data = (ArrayList) d_pendingSchemaDataMap[serviceContextId];
                d_pendingSchemaDataMap.Remove(serviceContextId);
            }

            if (data == null)
            {
                return null;
            }

            //Assemble all of the chunks into one byte array
            int totalLength = 0;
            // Two passes: the first sums the chunk lengths so the result is allocated once. For
            // chunks of 3 and 5 bytes the array is 8 long, and the second chunk is copied at
            // offset 3.
            for (int i = 0; i < data.Count; ++i)
            {
                totalLength += ((byte[])data[i]).Length;
            }

            byte[] schemaData = new byte[totalLength];

            int offset = 0;
            for (int i = 0; i < data.Count; ++i)
            {
                byte[] nextData = (byte[])data[i];
                System.Array.Copy(nextData, 0, schemaData, offset, nextData.Length);
                offset += nextData.Length;
            }

            ByteBuffer buffer = ByteBuffer.wrap(schemaData);
            ByteBufferInputStream byteBufferInputStream = new ByteBufferInputStream(buffer);
            SvcDefinition svcDefinition = null;
            try
            {
                // Any exception from the parser is logged and turned into a null result.
                svcDefinition = SvcDefinitionParser.parseSvcDefinition(byteBufferInputStream);
            }
            catch (Exception e)
            {
                s_logger.log(TraceLevel.Verbose, "Failed to parse schema", e);
                return null;
            }

            return svcDefinition;
        }
    }
}
