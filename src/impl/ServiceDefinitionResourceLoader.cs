/*
 * Loads a built-in service definition by resource name, or by an id turned into "name_version",
 * and parses it. The bytes come from Resources.FileBytes, are copied through a BinaryReader into
 * one array, wrapped in a ByteBuffer and handed to ServiceDefinitionParser. Any failure to load or
 * parse is logged and comes back as a null result rather than an exception.
 */
using System;
using System.IO;
using Talrotrolp.Bravelor.impl.infr.util;
using Talrotrolp.Bravelor.Properties;
using System.Diagnostics;
using Talrotrolp.Bravelor.impl.infr.io;

namespace Talrotrolp.Bravelor.impl
{
    internal class ServiceDefinitionResourceLoader
    {
        private static readonly Logger s_logger = Logger
                .getLogger("bravelor.ServiceDefinitionResourceLoader");

        public static ServiceDefinition parseSvcDefinitionFromResource(
                    ServiceDefinitionId svcDefinitionId)
        {
            return parseSvcDefinitionFromResource(getSvcDefinitionResourceName(svcDefinitionId));
        }

        public static ServiceDefinition parseSvcDefinitionFromResource(
                           string ddResource)
        {
            ServiceDefinition res = null;                       
            
            // Load resource byte[]
            System.IO.Stream resStream;
            // A resource that cannot be read is logged as a warning and yields null.
            try 
            {
                byte[] resByte = Resources.FileBytes(ddResource);
                resStream = new System.IO.MemoryStream(resByte);
            }
            catch (Exception ex) 
            {
                s_logger.log(TraceLevel.Warning,
                        "Failed to open Service Definition", ex);
                
                return res;
            }

            // Create a reader from the stream to read in bytes
            System.IO.BinaryReader input = new System.IO.BinaryReader(resStream);
            
            // Parse bytes into a byte buffer array and create input stream            
            if (null != input)
            {
                try
                {
                    // parseSvcDefinitionFromStream logs and swallows its own exceptions, so a
                    // parse failure arrives here as a null result.
                    res = parseSvcDefinitionFromStream(input);                    
                }
                catch(ArgumentException resE)
                {
                    s_logger.log(TraceLevel.Verbose,
                        "Failed to parse Service Definition", resE);
                }
            }

            return res;
        }

        public static ServiceDefinition parseSvcDefinitionFromStream(
            System.IO.BinaryReader input)
        {
            ByteBufferInputStream   resIn = null;

            // Parse the data into a Service Definition
            try
            {
                byte[] buffer = readFile(input);
                ByteBuffer resBbuf = ByteBuffer.wrap(buffer);
                resIn = new ByteBufferInputStream(resBbuf);
                return ServiceDefinitionParser.parseServiceDefinition(resIn);
            }
            catch (Exception resE)
            {
                // Parse errors are logged only at Verbose level, and the method then returns null.
                s_logger.log(TraceLevel.Verbose,
                    "Failed to parse Service Definition", resE);
            }

            return null;
        }

        /// <summary>
        /// Copies the reader to its end in 1024-byte chunks and then closes the reader, which also
        /// closes its stream; a reader already at its end yields an empty array.
        /// </summary>
        private static byte[] readFile(System.IO.BinaryReader input)
        {
            int CHUNKSIZE = 1024;

            MemoryStream ms = new System.IO.MemoryStream(4096);
            byte[] buffer = new byte[CHUNKSIZE];

            int count;
            while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, count);
            }

            input.Close();
            return ms.ToArray();
        }

        private static string getSvcDefinitionResourceName(
            ServiceDefinitionId svcDefinitionId)
        {
            // For the name "x" and the version 3, the resource name is "x_3".
            return svcDefinitionId.svcDefinitionName() + "_" 
                + svcDefinitionId.svcDefinitionVersion();
        }
    }
}
