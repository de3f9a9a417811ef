using System;
using System.IO;

using Talrotrolp.Bravelor.Internal.Common.Utilities;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Xml;
using ApisvschServiceDefinition = Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apisvsch.ServiceDefinition;

namespace Talrotrolp.Bravelor.Properties
{
    /// <summary>
    /// The service definitions built into the library. Each is embedded as service-definition XML
    /// (Properties/*.xml), read into the Apisvsch message classes and BER-encoded, which gives the
    /// bytes that ServiceDefinitionParser reads. Each definition is encoded once, on first use.
    /// </summary>
    internal class Resources
    {
        private static readonly Lazy<byte[]> s_admin =
            new Lazy<byte[]>(() => EncodeServiceDefinition("jaltetra.admin.xml"));

        private static readonly Lazy<byte[]> s_schemaDownload =
            new Lazy<byte[]>(() => EncodeServiceDefinition("jaltetra.schemadownload.xml"));

        private Resources()
        {
        }

        internal static byte[] jaltetra_admin => s_admin.Value;

        internal static byte[] jaltetra_schemadownload => s_schemaDownload.Value;

        private static byte[] EncodeServiceDefinition(string fileName)
        {
            var resourceName = typeof(Resources).Namespace + "." + fileName;
            using (Stream xml = typeof(Resources).Assembly.GetManifestResourceStream(resourceName))
            {
                if (xml == null)
                {
                    throw new FileNotFoundException("Missing embedded service definition.", resourceName);
                }

                var definition = CodecXmlDeserializer.CreateWithIsolatedCache()
                    .Deserialize<ApisvschServiceDefinition>(xml);
                return StreamUtilities.MergeBuffers(BerEncoderUtil.Encode(definition)).Array();
            }
        }
    }
}
