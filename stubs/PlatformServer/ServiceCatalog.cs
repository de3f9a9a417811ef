using System;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using Talrotrolp.Bravelor.Internal.Infrastructure.Io;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages;
using Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload;
using Talrotrolp.Bravelor.Internal.Requests.Implementation;
using ApisvschService = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch.Service;
using ApisvschServiceDefinition = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch.ServiceDefinition;
using SchemaRequest = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload.Request;
using SchemaResponse = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SchemaDownload.Response;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// The services the stand-in holds: every service-definition XML file in a directory
    /// (Services/ beside the program by default), read into the Apisvsch message classes and
    /// BER-encoded as the library's own Properties/Resources.cs does, which gives the bytes that
    /// the library's ServiceDefinitionParser reads after a download. Answers the schema download
    /// service (REQUEST to service code 90): a resolveRequest with the definition's name and
    /// version, a downloadRequest with the definition in chunks (PARTIAL responses but the last),
    /// and an errorResponse for a service or definition it does not hold.
    /// </summary>
    internal class ServiceCatalog
    {
        public const uint SchemaDownloadServiceCode = 90u;

        /// <summary>
        /// errorCode of the errorResponse for a name the catalog does not hold.
        /// </summary>
        public const int NotFoundErrorCode = 404;

        private readonly Dictionary<string, ApisvschServiceDefinition> d_byServiceName =
            new Dictionary<string, ApisvschServiceDefinition>();
        private readonly Dictionary<string, byte[]> d_encodedByDefinitionName = new Dictionary<string, byte[]>();
        private readonly EncodableCodec d_codec = new EncodableCodec();

        public ServiceCatalog(string directory)
        {
            CodecXmlDeserializer deserializer = CodecXmlDeserializer.CreateWithIsolatedCache();
            foreach (string path in Directory.GetFiles(directory, "*.xml"))
            {
                ApisvschServiceDefinition definition;
                using (Stream xml = File.OpenRead(path))
                {
                    definition = deserializer.Deserialize<ApisvschServiceDefinition>(xml);
                }
                d_encodedByDefinitionName[definition.Name] =
                    StreamUtilities.MergeBuffers(BerEncoderUtil.Encode(definition)).Array();
                foreach (ApisvschService service in definition.Service)
                {
                    d_byServiceName[service.Name] = definition;
                }
            }
        }

        /// <summary>
        /// Bytes of data per downloadResponse chunk.
        /// </summary>
        public int ChunkSize { get; set; } = 1024;

        public static string DefaultDirectory
        {
            get { return System.IO.Path.Combine(AppContext.BaseDirectory, "Services"); }
        }

        /// <summary>
        /// The definition holding the service of this name, or null.
        /// </summary>
        public ApisvschServiceDefinition Find(string serviceName)
        {
            ApisvschServiceDefinition definition;
            d_byServiceName.TryGetValue(serviceName, out definition);
            return definition;
        }

        /// <summary>
        /// The service code the library gives the service's requests and subscriptions: its
        /// defaultServiceId.
        /// </summary>
        public uint ServiceCode(string serviceName)
        {
            foreach (ApisvschService service in Find(serviceName).Service)
            {
                if (service.Name == serviceName)
                {
                    return (uint)service.DefaultServiceId.Value;
                }
            }
            throw new ArgumentException("No service " + serviceName);
        }

        public void HandleRequest(ServerConnection connection, MessageProlog prolog, byte[] payload)
        {
            SchemaRequest request = d_codec.DecodeRequest<SchemaRequest>(ByteBuffer.Wrap(payload));
            SchemaResponse response = new SchemaResponse();
            if (request.isResolveRequest())
            {
                string name = request.resolveRequest().name();
                ApisvschServiceDefinition definition = Find(name);
                if (definition == null)
                {
                    SetError(response, "Service " + name + " not found");
                }
                else
                {
                    response.makeResolveResponse();
                    ResolveInformation information = new ResolveInformation();
                    information.setObjectName(definition.Name);
                    information.setVersion(definition.Version);
                    response.resolveResponse().list().Add(information);
                }
                SendResponse(connection, prolog, response, false);
                return;
            }
            DownloadRequest download = request.downloadRequest();
            byte[] data;
            if (download == null || !d_encodedByDefinitionName.TryGetValue(download.objectName(), out data))
            {
                SetError(response, "Service definition " + (download != null ? download.objectName() : "") + " not found");
                SendResponse(connection, prolog, response, false);
                return;
            }
            int chunkTotal = (data.Length + ChunkSize - 1) / ChunkSize;
            for (int chunk = 0; chunk < chunkTotal; ++chunk)
            {
                FileData fileData = new FileData();
                fileData.setChunkNumber(chunk);
                fileData.setChunkTotalNumber(chunkTotal);
                int offset = chunk * ChunkSize;
                byte[] bytes = new byte[Math.Min(ChunkSize, data.Length - offset)];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                fileData.setData(bytes);
                response.makeDownloadResponse();
                response.downloadResponse().setObjectName(download.objectName());
                response.downloadResponse().setVersion(download.targetVersion());
                response.downloadResponse().setFileData(fileData);
                SendResponse(connection, prolog, response, chunk < chunkTotal - 1);
            }
        }

        private static void SetError(SchemaResponse response, string message)
        {
            response.makeErrorInfo();
            response.errorInfo().setErrorCode(NotFoundErrorCode);
            response.errorInfo().setErrorName(message);
        }

        private void SendResponse(ServerConnection connection, MessageProlog request, IEncodable body, bool partial)
        {
            MessageProlog response = PlatformServer.CreateResponse(request);
            response.IsPartialResponse = partial;
            connection.Send(response, PlatformServer.ToArray(d_codec.EncodeResponse(body)));
        }
    }
}
