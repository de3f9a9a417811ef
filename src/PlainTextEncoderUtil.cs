/*
 * Renders encodable objects as one-line readable text. encode wraps the target writer in
 * PlainTextEncoderUtil_UniversalVisitor, which sends null to "nil", sequences and choices to the
 * bracketed renderers in PlainTextEncoderUtil_Imp, and any other object to its ToString. A
 * sequence or choice is rendered by giving a fresh PlainTextEncoderUtil_Visitor an in-memory
 * writer, reading that text back and wrapping it in brackets; nested objects and list elements
 * come back through the universal visitor, so the recursion follows the object tree. Each
 * attribute appears as "name = value", separated from the previous one by a single space, so a
 * sequence prints like "[a = 1 b = 'x']".
 */
namespace Talrotrolp.Bravelor {namespace Internal {namespace Infrastructure {namespace Codec {namespace Encodable {
    
    using System.IO;

	internal sealed class PlainTextEncoderUtil
	{
		public static void encode(StreamWriter outputStream, IEncodable encodeableObj)
		{
			PlainTextEncoderUtil_UniversalVisitor visitor = new PlainTextEncoderUtil_UniversalVisitor( outputStream);
			visitor.visit( encodeableObj);
        }

		public static string encodeToString(IEncodable encodeableObj)
		{
            using (MemoryStream ms = new MemoryStream())
            {
                // The writer is not disposed inside this block, because disposing it would also
                // close the memory stream before it is read back.
                StreamWriter writer = new StreamWriter(ms);
                encode(writer, encodeableObj);
                // StreamWriter buffers its output, so without Flush the memory stream could still
                // be empty or partial when read.
                writer.Flush();
                // Writing leaves the position at the end; rewinding lets the reader see the whole
                // text from the start.
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(ms))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }

    sealed class PlainTextEncoderUtil_UniversalVisitor : ObjectAttributeVisitor
    {
        public PlainTextEncoderUtil_UniversalVisitor(StreamWriter os)
        {
            d_outputStream = os;
        }

        public int visit(System.Object obj)
        {
            if (null == obj)
            {
                // A null object is written as "nil" and counts as success.
                return PlainTextEncoderUtil_Imp.encode(d_outputStream);
            }
            else if (obj is IEncodableSequence)
            {
                // Sequence is tested before choice, so an object implementing both is printed as a
                // sequence.
                return PlainTextEncoderUtil_Imp.encode(d_outputStream,
                                                     (IEncodableSequence)obj);
            }
            else if (obj is IEncodableChoice)
            {
                return PlainTextEncoderUtil_Imp.encode(d_outputStream,
                                                     (IEncodableChoice)obj);
            }

            // Anything else, including boxed numbers inside lists, is printed with its ToString,
            // which uses the current culture.
            return PlainTextEncoderUtil_Imp.encode(d_outputStream, obj);
        }

        StreamWriter d_outputStream;
    }

    sealed class PlainTextEncoderUtil_Imp
    {
        public static int encode(StreamWriter outputStream)
        {
            outputStream.Write("nil");
            return 0;
        }

        public static int encode(StreamWriter outputStream, System.Object d)
        {
            outputStream.Write(d.ToString());
            return 0;
        }

        /// <summary>
        /// Renders a sequence inside square brackets and returns the status from AccessAttributes.
        /// </summary>
        public static int encode(StreamWriter outputStream, IEncodableSequence sequence)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(ms);
                // A fresh visitor starts its call count at 0, so the first attribute of this
                // sequence gets no leading space.
                PlainTextEncoderUtil_Visitor tv = new PlainTextEncoderUtil_Visitor(writer);

                // Attributes are rendered into a private buffer first, so a failure can replace
                // the partial text instead of leaving it in the output.
                int rc = sequence.AccessAttributes(tv);

                writer.Flush();
                outputStream.Write('[');
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(ms))
                {
                    string sequenceStr = sr.ReadToEnd();
                    // On failure only the code appears, so rc 3 prints "[<ERROR_3>]" and the
                    // rendered attributes are dropped.
                    outputStream.Write(rc == 0 ? sequenceStr : string.Format("<ERROR_{0}>", rc));
                    outputStream.Write(']');
                    return rc;
                }
            }
		}

		/// <summary>
		/// Renders the selected member of a choice inside square brackets and returns the status
		/// from accessSelection, or 0 when nothing is selected.
		/// </summary>
		public static int encode(StreamWriter outputStream, IEncodableChoice choice)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(ms);
                PlainTextEncoderUtil_Visitor tv = new PlainTextEncoderUtil_Visitor(writer);
                int rc = 0;

                int choiceType = choice.selectionId();

                outputStream.Write('[');
                // A selection id of -1 means no member is selected; the output is then "[SELECTION
                // UNDEFINED]" and accessSelection is not called.
                if (choiceType != -1)
                {
                    rc = choice.accessSelection(tv);
                    writer.Flush();
                    ms.Seek(0, SeekOrigin.Begin);
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        string sequenceStr = sr.ReadToEnd();
                        // As for sequences, a nonzero status replaces the selection's text with
                        // "<ERROR_n>".
                        outputStream.Write(rc == 0 ? sequenceStr : string.Format("<ERROR_{0}>", rc));
                    }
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

	/// <summary>
	/// Writes each attribute it is handed as "name = value"; one instance renders the members of a
	/// single sequence or choice, and d_callCount decides where separators go.
	/// </summary>
	sealed class PlainTextEncoderUtil_Visitor : AttributeVisitor
    {
        public PlainTextEncoderUtil_Visitor(StreamWriter stream)
        {
            d_outputStream = stream;
        }

        public int visitAttribute(bool? b, AttributeInfo ainfo)
        {
            // The post-increment makes the first call write no separator and every later call
            // write one space first.
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            // Nullable overloads print "nil" for a missing value; present values use ToString with
            // the current culture, so a double? of 1.5 may print "1,5" where the plain double
            // overload prints "1.5".
            string valueAsString = b == null ? "nil" : b.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(byte? b, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = b == null ? "nil" : b.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(short? s, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = s == null ? "nil" : s.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(int? i, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = i == null ? "nil" : i.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(uint? i, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = i == null ? "nil" : i.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(long? l, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = l == null ? "nil" : l.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(float? f, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = f == null ? "nil" : f.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(double? d, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            string valueAsString = d == null ? "nil" : d.ToString();
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(bool b, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            // bool.ToString gives "True" or "False", so the output reads "flag = True".
            d_outputStream.Write(ainfo.name() + " = " + b.ToString());
            return 0;
        }

        public int visitAttribute(byte b, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            // Plain numeric overloads format with the invariant culture, so the output does not
            // change with the machine's locale.
            d_outputStream.Write(ainfo.name() + " = " + b.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(byte[] ba, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = "
                + Utilities.PrintUtil.HexDumpSingleLine(ba));
            return 0;
        }

        public int visitAttribute(short s, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = " + s.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(int i, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = " + i.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(uint i, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = " + i.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(long l, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = " + l.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(float f, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = " + f.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(double d, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = " + d.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return 0;
        }

        public int visitAttribute(string s, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            // Strings are wrapped in single quotes, so "abc" prints as 'abc', while null prints as
            // nil without quotes.
            string valueAsString = s == null ? "nil" : "'" + s + "'";
            d_outputStream.Write(ainfo.name() + " = " + valueAsString);
            return 0;
        }

        public int visitAttribute(IEncodable obj, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            int rc = 0;
            if (obj != null)
            {
                // The nested object is rendered through the universal visitor, which adds its own
                // brackets for sequences and choices, so a nested sequence prints as "[[x = 1]]".
                d_outputStream.Write("[");
                PlainTextEncoderUtil_UniversalVisitor visitor = new PlainTextEncoderUtil_UniversalVisitor(d_outputStream);
                rc = visitor.visit(obj);
                d_outputStream.Write("]");
            }
            else
            {
                d_outputStream.Write("nil");
            }

            // Returns the nested object's status, or 0 when it is null.
            return rc;
        }

        public int visitAttribute(System.Collections.ArrayList array, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }


            // The name is written before the null test, so a missing list prints as "name = nil".
            d_outputStream.Write(ainfo.name() + " = ");
            int rc = 0;
            if (array != null)
            {
                d_outputStream.Write("[");
                int arrayCount = array.Count;
                PlainTextEncoderUtil_UniversalVisitor visitor = new PlainTextEncoderUtil_UniversalVisitor(d_outputStream);
                // Elements are separated by ", ", so a list holding 1, null and 2 prints as "name
                // = [1, nil, 2]".
                for (int i = 0; i < arrayCount; ++i)
                {
                    if (i != 0)
                    {
                        d_outputStream.Write(", ");
                    }
                    object obj = array[i];
                    if (obj == null)
                    {
                        d_outputStream.Write("nil");
                    }
                    else
                    {
                        // rc is overwritten for each element, so the value returned is the status
                        // of the last non-null element visited.
                        rc = visitor.visit(obj);
                    }
                }
                d_outputStream.Write("]");
            }
            else
            {
                d_outputStream.Write("nil");
            }
            return rc;
        }

        /// <summary>
        /// Behaves like the ArrayList overload for typed lists: null lists print "nil", null
        /// elements print "nil", and each other element goes through the universal visitor.
        /// </summary>
        public int visitAttribute<T>(System.Collections.Generic.IList<T> array, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }


            d_outputStream.Write(ainfo.name() + " = ");
            int rc = 0;
            if (array != null)
            {
                d_outputStream.Write("[");
                int arrayCount = array.Count;
                PlainTextEncoderUtil_UniversalVisitor visitor = new PlainTextEncoderUtil_UniversalVisitor(d_outputStream);
                for (int i = 0; i < arrayCount; ++i)
                {
                    if (i != 0)
                    {
                        d_outputStream.Write(", ");
                    }
                    object obj = array[i];
                    if (obj == null)
                    {
                        d_outputStream.Write("nil");
                    }
                    else
                    {
                        rc = visitor.visit(obj);
                    }
                }
                d_outputStream.Write("]");
            }
            else
            {
                d_outputStream.Write("nil");
            }
            return rc;
        }

        public int visitAttribute(Datetime dateTime, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            // A missing Datetime prints "nil"; otherwise its own ToString supplies the text.
            string str = dateTime == null ? "nil" : dateTime.ToString();
            d_outputStream.Write(ainfo.name() + " = " + str);
            return 0;
        }

        public int visitAttribute(Io.ByteBuffer buffer, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }

            d_outputStream.Write(ainfo.name() + " = ");

            if (buffer == null)
            {
                d_outputStream.Write("nil");
                return 0;
            }

            // Bytes are read with Get on the duplicate, not on buffer itself, and Remaining is
            // taken once as the loop count.
            Io.ByteBuffer shadowBuffer = buffer.Duplicate();
            int limit = shadowBuffer.Remaining();

            // An empty buffer prints "[  ]" with two spaces, since the loop writes nothing between
            // the brackets.
            d_outputStream.Write("[ ");
            for (int i = 0; i < limit; ++i)
            {
                if (i > 0)
                {
                    d_outputStream.Write(", ");
                }
                // Masking with 0xff yields 0 to 255 for each byte; values print in lowercase hex
                // without padding, so bytes 10 and 255 give "0xa, 0xff".
                d_outputStream.Write("0x" + (shadowBuffer.Get() & 0xff).ToString("x", System.Globalization.CultureInfo.InvariantCulture));

            }
            d_outputStream.Write(" ]");
            return 0;
        }

        StreamWriter d_outputStream;
        /// <summary>
        /// Counts visitAttribute calls on this instance, starting at 0; only its being nonzero
        /// matters, for the separator.
        /// </summary>
        int d_callCount;
    }
}}}}}
