using System;
using System.IO;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.util;
using System.Diagnostics;

namespace Talrotrolp.Bravelor.impl
{
    /// <summary>
    /// Loads Service Definition files that are bundled into the application
    /// </summary>
    class SvcDefinitionResourceLoader
    {
        /// <summary>
        /// Loaded schemas come from embedded resources, not the file system.
        /// </summary>
        private static readonly Logger s_logger = Logger.getLogger(typeof(SvcDefinitionResourceLoader).FullName);

        /// <summary>
        /// Load a Service Definition file from the resources
        /// </summary>
        /// <param name="svcDefinitionId">the Name Version pair of the Service Definition to load</param>
        /// <returns>the loaded Service Definition or null if the definition cannot be loaded</returns>
        public static SvcDefinition parseSvcDefinitionFromResource(SvcDefinitionId svcDefinitionId)
        {
            // The resource name is built as name, underscore, version.
            return parseSvcDefinitionFromResource(getSvcDefinitionResourceName(svcDefinitionId));
        }

        /// <summary>
        /// Load a Schema file from the resources
        /// </summary>
        /// <param name="ddResource">the Schema file name</param>
        /// <returns>the loaded Schema or null if the Schema cannot be loaded</returns>
        public static SvcDefinition parseSvcDefinitionFromResource(string ddResource)
        {
            SvcDefinition svcDefinition = null;
            MemoryStream ms;
            BinaryReader input = null;

            try
            {
                // Any failure to find or read the resource is logged and returns null rather than
                // throwing.
                byte[] data = Resources.FileBytes(ddResource);
                ms = new MemoryStream(data);
            }
            catch (Exception e)
            {
                s_logger.log(TraceLevel.Warning, "Failed to open Service Definition", e);
                return svcDefinition;
            }

            input = new BinaryReader(ms);

            if (input != null)
            {
                try
                {
                    // Only ArgumentException is caught here; parseSvcDefinitionFromFile catches
                    // everything else itself.
                    svcDefinition = parseSvcDefinitionFromFile(input);
                }
                catch (ArgumentException e)
                {
                    s_logger.log(TraceLevel.Verbose, "Failed to parse Service Definition", e);
                }
            }

            return svcDefinition;
        }

        /// <summary>
        /// Load a Service Definition from the specified resource file
        /// </summary>
        /// <param name="input">Service Definition resource to load</param>
        /// <returns>the loaded Service Definition or null if the resource cannot be loaded</returns>
        private static SvcDefinition parseSvcDefinitionFromFile(BinaryReader input)
        {
            ByteBufferInputStream buffer = null;

            try
            {
                // readFile closes the reader once all bytes are read.
                byte [] data = readFile(input);
                buffer = new ByteBufferInputStream(ByteBuffer.wrap(data));
                return SvcDefinitionParser.parseSvcDefinition(buffer);
            }
            catch (Exception e)
            {
                s_logger.log(TraceLevel.Verbose, "Failed to parse Service Definition", e);
            }

            // Null signals a read or parse failure that has already been logged.
            return null;
        }

        private static byte[] readFile(BinaryReader input)
        {
            // Copies in 1024-byte blocks until Read returns 0, so input of any length is read in
            // full.
            MemoryStream ms = new MemoryStream(4096);
            byte[] buffer = new byte[1024];
            int read;

            while((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                ms.Write(buffer, 0, read);
            }

            input.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Create a string description of a Service Definition of the specified type and version
        /// </summary>
        /// <param name="svcDefinitionId">type and version to create file name for</param>
        /// <returns>file name for a Service Definition of the specified type and version</returns>
        private static string getSvcDefinitionResourceName(SvcDefinitionId svcDefinitionId)
        {
            // For example, name "jaltetra.svc" with version "1.0" becomes "jaltetra.svc_1.0".
            string ddResource =
                    svcDefinitionId.svcDefinitionName() + "_" + svcDefinitionId.svcDefinitionVersion();

            return ddResource;
        }
    }
}
