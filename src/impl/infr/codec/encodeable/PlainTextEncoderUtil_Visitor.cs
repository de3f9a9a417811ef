/*
 * Writes each visited attribute into a StreamWriter as plain text of the form name = value, with a
 * single space between attributes. Null values print as nil, and strings are wrapped in single
 * quotes. Nested sequences, choices and array elements are handed to a fresh
 * PlainTextEncoderUtil_UniversalVisitor writing to the same stream, so their output lands inline.
 * Overloads return 0, except those that return what the nested visitor gave back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Talrotrolp.Bravelor;

namespace Talrotrolp.Bravelor.impl.infr.codec.encodeable
{
    sealed class PlainTextEncoderUtil_Visitor : AttributeVisitor
    {
        private StreamWriter d_outputStream;
        /// <summary>
        /// Counts the calls that wrote output. The first call writes no leading space and every
        /// later call writes one. The byte[] overload doesn't increment it.
        /// </summary>
        private int d_callCount;

        public PlainTextEncoderUtil_Visitor(StreamWriter stream)
        {
            d_outputStream = stream;
        }

        /// <summary>
        /// Nullable overloads print nil for a missing value and otherwise use the value's ToString,
        /// so true prints as True.
        /// </summary>
        public int visitAttribute(bool? b, AttributeInfo ainfo)
        {
            String booleanString;
            //SPECIAL CASE WHERE WE HANDLE A SINGLE BOOLEAN NOT IN AN ARRAY
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            booleanString = b == null ? "nil" : b.ToString();
            d_outputStream.Write(ainfo.name() + " = " + booleanString);
            return 0;
        }

        public int visitAttribute(byte? b, AttributeInfo ainfo)
        {
            String bypString;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            bypString = b == null ? "nil" : b.ToString();
            d_outputStream.Write(ainfo.name() + " = " + bypString);
            return 0;
        }

        public int visitAttribute(short? s, AttributeInfo ainfo)
        {
            String sString;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            sString = s == null ? "nil" : s.ToString();
            d_outputStream.Write(ainfo.name() + " = " + sString);
            return 0;
        }

        public int visitAttribute(int? i, AttributeInfo ainfo)
        {
            String iString;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            iString = i == null ? "nil" : i.ToString();
            d_outputStream.Write(ainfo.name() + " = " + iString);
            return 0;
        }

        public int visitAttribute(long? l, AttributeInfo ainfo)
        {
            String lString;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            lString = l == null ? "nil" : l.ToString();
            d_outputStream.Write(ainfo.name() + " = " + lString);
            return 0;
        }

        /// <summary>
        /// ToString uses the current culture, so the decimal separator can differ between machines,
        /// as in 1.5 or 1,5.
        /// </summary>
        public int visitAttribute(float? f, AttributeInfo ainfo)
        {
            String fString;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            fString = f == null ? "nil" : f.ToString();
            d_outputStream.Write(ainfo.name() + " = " + fString);
            return 0;
        }

        public int visitAttribute(double? d, AttributeInfo ainfo)
        {
            String dString;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            dString = d == null ? "nil" : d.ToString();
            d_outputStream.Write(ainfo.name() + " = " + dString);
            return 0;
        }

        public int visitAttribute(bool b, AttributeInfo ainfo)
        {
            //SPECIAL CASE WHERE WE HANDLE A SINGLE BOOLEAN NOT IN AN ARRAY
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + b.ToString());
            return 0;
        }

        public int visitAttribute(byte b, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + b.ToString());
            return 0;
        }

        /// <summary>
        /// Returns 0 with no output and without counting the call, so a byte array adds neither a
        /// separator nor a name.
        /// </summary>
        public int visitAttribute(byte[] ba, AttributeInfo ainfo)
        {
            //should not arrive to this point
            return 0;
        }

        public int visitAttribute(short s, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + s.ToString());
            return 0;
        }

        public int visitAttribute(int i, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + i.ToString());
            return 0;
        }

        public int visitAttribute(long l, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + l.ToString());
            return 0;
        }

        public int visitAttribute(float f, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + f.ToString());
            return 0;
        }

        public int visitAttribute(double d, AttributeInfo ainfo)
        {
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = " + d.ToString());
            return 0;
        }

        /// <summary>
        /// Only strings get quotes: "ab" prints as name = 'ab'. Quotes inside the string are
        /// written as they are, without escaping.
        /// </summary>
        public int visitAttribute(string s, AttributeInfo ainfo)
        {
            String stringAContent;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            stringAContent = s == null ? "nil" : ("'" + s + "'");
            d_outputStream.Write(ainfo.name() + " = " + stringAContent);
            return 0;
        }

        /// <summary>
        /// Unlike the other overloads, this one writes no name prefix. Its output is the nested
        /// rendering in brackets, or nil.
        /// </summary>
        public int visitAttribute(Encodeable obj, AttributeInfo ainfo)
        {
            //visit a choice or sequence
            int rc;
            PlainTextEncoderUtil_UniversalVisitor universalVisitorObject;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            rc = 0;
            if (obj != null)
            {
                d_outputStream.Write("[");
                universalVisitorObject = new PlainTextEncoderUtil_UniversalVisitor(d_outputStream);
                rc = universalVisitorObject.visit(obj);
                d_outputStream.Write("]");
            }
            else
            {
                d_outputStream.Write("nil");
            }
            return rc;
        }

        /// <summary>
        /// Elements are joined by ", " inside brackets. Null elements print nil and are not
        /// visited. rc keeps only the result of the last element visited, so the value returned
        /// reflects that element alone.
        /// </summary>
        public int visitAttribute(ArrayList array, AttributeInfo ainfo)
        {
            int rc;
            PlainTextEncoderUtil_UniversalVisitor universalVisitorObject;
            int n, j;
            object a;

            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = ");
            rc = 0;
            if (array != null)
            {
                d_outputStream.Write("[");
                universalVisitorObject = new PlainTextEncoderUtil_UniversalVisitor(d_outputStream);
                for (n = array.Count, j = 0; j < n; j++)
                {
                    if (j != 0)
                    {
                        d_outputStream.Write(", ");
                    }
                    a = array[j];
                    if (a == null)
                    {
                        d_outputStream.Write("nil");
                    }
                    else
                    {
                        rc = universalVisitorObject.visit(a);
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
        /// Same layout as the ArrayList overload. Each element is boxed to object for the null
        /// check and the nested visit.
        /// </summary>
        public int visitAttribute<T>(IList<T> array, AttributeInfo ainfo)
        {
            int rc;
            PlainTextEncoderUtil_UniversalVisitor universalVisitorObject;
            int n, j;
            object a;

            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = ");
            rc = 0;
            if (array != null)
            {
                d_outputStream.Write("[");
                universalVisitorObject = new PlainTextEncoderUtil_UniversalVisitor(d_outputStream);
                for (n = array.Count, j = 0; j < n; j++)
                {
                    if (j != 0)
                    {
                        d_outputStream.Write(", ");
                    }
                    a = array[j];
                    if (a == null)
                    {
                        d_outputStream.Write("nil");
                    }
                    else
                    {
                        rc = universalVisitorObject.visit(a);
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
        /// A null Datetime prints nil; otherwise its ToString is written without quotes.
        /// </summary>
        public int visitAttribute(Datetime dateTime, AttributeInfo ainfo)
        {
            String stringAContent;
            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            stringAContent = dateTime == null ? "nil" : dateTime.ToString();
            d_outputStream.Write(ainfo.name() + " = " + stringAContent);
            return 0;
        }

        /// <summary>
        /// Prints as many bytes as remaining() reports on the duplicate, as comma-separated
        /// lowercase hex inside "[ " and " ]" with no zero padding. Bytes 10 and 255, for example,
        /// print as [ 0xa, 0xff ].
        /// </summary>
        public int visitAttribute(Talrotrolp.Bravelor.impl.infr.io.ByteBuffer buffer, AttributeInfo ainfo)
        {
            Talrotrolp.Bravelor.impl.infr.io.ByteBuffer duplicateBuffer;
            int numBytes;
            int byteIndex;

            if (d_callCount++ != 0)
            {
                d_outputStream.Write(' ');
            }
            d_outputStream.Write(ainfo.name() + " = ");

            // A null buffer prints nil after the name and returns at once.
            if (buffer == null)
            {
                d_outputStream.Write("nil");
                return 0;
            }
            //remember that get has side-effect on duplicateBuffer
            duplicateBuffer = buffer.duplicate();
            numBytes = duplicateBuffer.remaining();
            d_outputStream.Write("[ ");
            for (byteIndex = 0; byteIndex < numBytes; byteIndex++)
            {
                if (byteIndex > 0)
                {
                    d_outputStream.Write(", ");
                }
                // Masking with 0xff keeps the low eight bits, so a byte read as -1 prints as 0xff
                // instead of a sign-extended value.
                d_outputStream.Write("0x" + (duplicateBuffer.get() & 0xff).ToString("x"));
            }
            d_outputStream.Write(" ]");
            return 0;
        }
    }
}
