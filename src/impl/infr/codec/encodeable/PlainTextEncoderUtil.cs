/*
 * Renders encodeable objects as readable text. A universal visitor chooses the rendering by
 * runtime type: "nil" for null, ToString for plain values, and bracketed content for sequences and
 * choices. Sequence and choice content is first written by a PlainTextEncoderUtil_Visitor into an
 * in-memory buffer. That buffer is copied to the output only once the visit's return code is
 * known, so a failing visit leaves an error marker in place of partial text. PlainTextEncoderUtil
 * is the entry point, writing either to a caller's StreamWriter or to a returned string.
 */
using System;
using System.IO;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable {
    internal sealed class PlainTextEncoderUtil_UniversalVisitor : ObjectAttributeVisitor
    {
        private StreamWriter d_outputStream ;

        public PlainTextEncoderUtil_UniversalVisitor(StreamWriter os) {
            d_outputStream = os;
        }

        public int visit(Object obj) {
            if (obj == null) {
                return PlainTextEncoderUtil_Imp.encode(d_outputStream);
            }

            // Sequence is tested before choice, so an object that is both is rendered as a
            // sequence.
            if (obj is EncodeableSequence) {
                return PlainTextEncoderUtil_Imp.encode(d_outputStream,
                                                      (EncodeableSequence)obj);
            }

            if (obj is EncodeableChoice) {
                return PlainTextEncoderUtil_Imp.encode(d_outputStream,
                                                      (EncodeableChoice)obj);
            }

            // Anything that is neither a sequence nor a choice falls back to its ToString text,
            // written without brackets.
            return PlainTextEncoderUtil_Imp.encode(d_outputStream, obj);
        }
    }
    
    internal sealed class PlainTextEncoderUtil_Imp
    {
        public static int encode(StreamWriter outputStream) {
            outputStream.Write("nil") ;
            return 0;
        }

        public static int encode(StreamWriter outputStream, Object d) {
            outputStream.Write(d.ToString()) ;
            return 0;
        }

        public static int encode(StreamWriter outputStream, EncodeableSequence sequence)
        {
            // Attribute text goes to a private buffer first, so nothing reaches the real output
            // until the return code is known.
            using (MemoryStream memoryStream = new MemoryStream())
            using (StreamWriter memoryWriter = new StreamWriter(memoryStream))
            {
                PlainTextEncoderUtil_Visitor visitor =
                    new PlainTextEncoderUtil_Visitor(memoryWriter);

                int rc = sequence.AccessAttributes(visitor);

                // The StreamWriter buffers internally, so without this flush the reader below
                // could see an empty or truncated stream.
                memoryWriter.Flush();

                outputStream.Write('[');
                // Writing left the stream positioned at its end, and rewinding lets ReadToEnd
                // return everything written.
                memoryStream.Seek(0, SeekOrigin.Begin);
                StreamReader memoryReader = new StreamReader(memoryStream);
                string contentOfMemoryStream = memoryReader.ReadToEnd();
                // A nonzero code discards the buffered text. For example, rc 3 produces
                // "[<ERROR_3>]", and the same code is returned to the caller.
                outputStream.Write(rc == 0 ? contentOfMemoryStream : "<ERROR_" + Convert.ToString(rc) + ">");
                outputStream.Write(']');

                return rc;
            }
        }

        public static int encode(
            StreamWriter outputStream,
            EncodeableChoice choice)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (StreamWriter memoryWriter = new StreamWriter(memoryStream))
            {
                PlainTextEncoderUtil_Visitor visitor =
                    new PlainTextEncoderUtil_Visitor(memoryWriter);

                int rc = 0;
                int selectionId = choice.selectionId();

                outputStream.Write('[');
                // With no valid selection nothing is visited, rc stays 0 and the output is
                // "[SELECTION UNDEFINED]".
                if (selectionId != EncodeableChoice_Fields.INVALID_SELECTIONID)
                {
                    rc = choice.accessSelection(visitor);

                    memoryWriter.Flush();

                    memoryStream.Seek(0, SeekOrigin.Begin);
                    StreamReader memoryReader = new StreamReader(memoryStream);
                    string contentOfMemoryStream = memoryReader.ReadToEnd();
                    outputStream.Write(rc == 0 ? contentOfMemoryStream : "<ERROR_" + Convert.ToString(rc) + ">");
                }
                else
                {
                    outputStream.Write("SELECTION UNDEFINED");
                }

                outputStream.Write(']');

                return rc;
            }
        }
    }

    internal sealed class PlainTextEncoderUtil
    {
        /// <summary>
        /// The return code from visit is dropped, so callers learn of an error only from the
        /// &lt;ERROR_n&gt; marker in the text.
        /// </summary>
        public static void encode(StreamWriter outputStream, Encodeable encodeableObj)
        {
            PlainTextEncoderUtil_UniversalVisitor v =
                new PlainTextEncoderUtil_UniversalVisitor(outputStream);
            v.visit(encodeableObj);
        }

        public static string encodeToString(Encodeable encodeableObj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            using (StreamWriter memoryWriter = new StreamWriter(memoryStream))
            {
                PlainTextEncoderUtil.encode(memoryWriter, encodeableObj);
                // Flushing before the rewind makes the buffered characters reach the memory stream
                // so they can be read back.
                memoryWriter.Flush();

                memoryStream.Seek(0, SeekOrigin.Begin);
                StreamReader memoryReader = new StreamReader(memoryStream);
                string contentOfMemoryStream = memoryReader.ReadToEnd();
                return contentOfMemoryStream;
            }
        }
    }
}
