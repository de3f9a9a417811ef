/*
 * Loads an embedded service definition as raw bytes and passes them to ServiceDefinitionParser.
 * Depending on throwOnFailure, any failure becomes either a null result or an ArgumentException. A
 * ServiceDefinitionId is first reduced to a resource name, and Resources.FileBytes maps that name
 * to an embedded byte array. Those bytes are copied through a BinaryReader into a fresh array,
 * which is wrapped in a ByteBuffer for the parser. The logSchema flag is passed through unchanged
 * at every step.
 */
using System.IO;
using Talrotrolp.Bravelor.Internal.Infrastructure.ExtensionMethods;
using Talrotrolp.Bravelor.Internal.Logging;

namespace Talrotrolp.Bravelor.Internal
{
    class ServiceDefinitionResourceLoader
    {
        static private readonly Logger Logger = LoggerCreator.CreateUnscoped("ServiceDefinitionResourceLoader");

        public static ServiceDefinition parseSvcDefinitionFromResource(ServiceDefinitionId svcDefinitionId,
            bool throwOnFailure = false, bool logSchema = true)
        {
            var svcDefinitionName = getSvcDefinitionResourceName(svcDefinitionId);
            return parseSvcDefinitionFromResource(svcDefinitionName, throwOnFailure, logSchema);
        }

        public static ServiceDefinition parseSvcDefinitionFromResource(string svcDefinitionName,
            bool throwOnFailure = false, bool logSchema = true)
        {
            try
            {
                // If FileBytes finds no match it returns null, and the MemoryStream constructor
                // then throws ArgumentNullException, which lands in the catch below.
                using (var resourceStream = new MemoryStream(Resources.FileBytes(svcDefinitionName)))
                using (var reader = new BinaryReader(resourceStream))
                {
                    return parseSvcDefinitionFromStream(reader, throwOnFailure, logSchema);
                }
            }
            catch (System.Exception e)
            {
                Logger.Warning("Failed to open Service Definition", e);
                // With throwOnFailure set, the ArgumentException thrown by
                // parseSvcDefinitionFromStream is caught here as well. The caller then receives
                // "Failed to open" wrapping "Failed to parse", and both the verbose and the
                // warning messages are logged.
                if (throwOnFailure)
                {
                    throw new System.ArgumentException("Failed to open Service Definition.", e);
                }
                return null;
            }
        }

        public static ServiceDefinition parseSvcDefinitionFromStream(BinaryReader input,
            bool throwOnFailure = false, bool logSchema = true)
        {
            try
            {
                return ServiceDefinitionParser.parseServiceDefinition(
                    new Bravelor.Internal.Infrastructure.Io.ByteBufferInputStream(
                        Bravelor.Internal.Infrastructure.Io
                            .ByteBuffer.Wrap(readFile(input))), logSchema);
            }
            catch (System.Exception e)
            {
                // Parse errors are logged only at verbose level; without throwOnFailure the method
                // falls through to return null.
                Logger.Verbose("Failed to parse Service Definition", e);
                if (throwOnFailure)
                {
                    throw new System.ArgumentException("Failed to parse Service Definition.", e);
                }
            }
            return null;
        }

        /// <summary>
        /// Copies everything the reader yields, 1024 bytes per read, until Read returns 0. A
        /// 2500-byte stream takes reads of 1024, 1024 and 452 bytes, then one more read that
        /// returns 0. The reader passed in is closed here, so it cannot be read again afterwards.
        /// </summary>
        private static byte[] readFile(BinaryReader input)
        {
            using (MemoryStream outStream = new MemoryStream(4096)) {
                var buffer = new byte[1024];
                int len;
                while ((len = input.Read(buffer, 0, buffer.Length))>0) {
                    outStream.Write(buffer, 0, len);
                }
                input.Close();
                return outStream.ToArray();
            }
        }

        /// <summary>
        /// For name "x" with version "2" the result is "x_2"; a null or empty version gives just
        /// "x".
        /// </summary>
        private static string getSvcDefinitionResourceName(ServiceDefinitionId svcDefinitionId)
        {
            if (string.IsNullOrEmpty(svcDefinitionId.svcDefinitionVersion()))
            {
                return svcDefinitionId.svcDefinitionName();
            }

            return svcDefinitionId.svcDefinitionName() + "_" + svcDefinitionId.svcDefinitionVersion();
        }
    }

    class Resources
    {
        static private System.Resources.ResourceManager resourceMan;

        private Resources()
        {
        }

        /// <summary>
        /// Created on first access for the "Talrotrolp.Bravelor.Properties.schema" resource set in
        /// this assembly, then reused on later accesses.
        /// </summary>
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new System.Resources.ResourceManager("Talrotrolp.Bravelor.Properties.schema", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Matching is ordinal and exact, so only the two listed names return bytes. Any other name
        /// returns null, including a versioned one such as "jaltetra.admin_1" or a different
        /// casing.
        /// </summary>
        internal static byte[] FileBytes(string name)
        {
            if (name.EqualsOrdinal("jaltetra.admin"))
                return Properties.Resources.jaltetra_admin;
            else if (name.EqualsOrdinal("jaltetra.schemadownload"))
                return Properties.Resources.jaltetra_schemadownload;
            return null;
        }
    }
}
