/*
 * Message types for a reference-data service and a market-data service. Each keeps its element
 * values in one object array, which the base constructor sizes from the attribute table before
 * calling the subclass Reset. Visiting and manipulating dispatch on each value's runtime type.
 * When visited, a null value is skipped. When manipulated, scalars are replaced by what the
 * manipulator returns, while lists and nested sequences are handed over and filled in place; any
 * other type throws. The typed properties and constructors read and write fixed slots, so a slot's
 * position must match the id in its AttributeInfo. SecurityData derives nameLength from the
 * security string. MarketData derives bid and ask as last minus and plus 0.01, rounded to two
 * places, so a last of 10.5 gives 10.49 and 10.51.
 */
using System;
using System.Collections.Generic;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Stubs
{
    /// <summary>
    /// A BER sequence whose attributes are kept in an array indexed by attribute id, as the
    /// service definitions in Services/*.xml number their elements; the library's
    /// BerEncoderUtil/BerDecoderUtil encode and decode it as they do the generated message classes.
    /// A null value is an absent optional element.
    /// </summary>
    internal abstract class FieldSequence : IEncodableSequence
    {
        private readonly AttributeInfo[] d_info;
        protected readonly object[] d_values;

        protected FieldSequence(AttributeInfo[] info)
        {
            d_info = info;
            d_values = new object[info.Length];
            Reset();
        }

        public abstract object CreateNewInstance();

        /// <summary>
        /// Sets every attribute to its starting value (lists empty, numbers 0).
        /// </summary>
        public abstract void Reset();

        public AttributeInfo LookupAttributeInfo(int attributeId)
        {
            return attributeId >= 0 && attributeId < d_info.Length ? d_info[attributeId] : null;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            CheckId(attributeId);
            return Visit(visitor, attributeId);
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            for (int i = 0; i < d_values.Length; ++i)
            {
                Visit(visitor, i);
            }
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            CheckId(attributeId);
            Manipulate(manipulator, attributeId);
            return 0;
        }

        public int ManipulateAttributes(AttributeManipulator manipulator)
        {
            for (int i = 0; i < d_values.Length; ++i)
            {
                Manipulate(manipulator, i);
            }
            return 0;
        }

        private void CheckId(int attributeId)
        {
            if (attributeId < 0 || attributeId >= d_values.Length)
            {
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
        }

        private int Visit(AttributeVisitor visitor, int id)
        {
            AttributeInfo info = d_info[id];
            switch (d_values[id])
            {
                case null:
                    return 0;
                case string s:
                    return visitor.visitAttribute(s, info);
                case int i:
                    return visitor.visitAttribute(i, info);
                case long l:
                    return visitor.visitAttribute(l, info);
                case double d:
                    return visitor.visitAttribute(d, info);
                case List<string> strings:
                    return visitor.visitAttribute(strings, info);
                case List<SecurityData> securities:
                    return visitor.visitAttribute(securities, info);
                case IEncodable nested:
                    return visitor.visitAttribute(nested, info);
                default:
                    throw new ArgumentException("Unsupported attribute " + info.name());
            }
        }

        private void Manipulate(AttributeManipulator manipulator, int id)
        {
            AttributeInfo info = d_info[id];
            switch (d_values[id])
            {
                case string s:
                    d_values[id] = manipulator.manipulateAttribute(s, info);
                    break;
                case int i:
                    d_values[id] = manipulator.manipulateAttribute(i, info);
                    break;
                case long l:
                    d_values[id] = manipulator.manipulateAttribute(l, info);
                    break;
                case double d:
                    d_values[id] = manipulator.manipulateAttribute(d, info);
                    break;
                case List<string> strings:
                    manipulator.manipulateAttribute(strings, info);
                    break;
                case List<SecurityData> securities:
                    manipulator.manipulateAttribute(securities, info);
                    break;
                case IEncodable nested:
                    manipulator.manipulateAttribute(nested, info);
                    break;
                default:
                    throw new ArgumentException("Unsupported attribute " + info.name());
            }
        }
    }

    /// <summary>
    /// //stub/refdata ReferenceDataRequest: securities (0), fields (1, optional).
    /// </summary>
    internal sealed class ReferenceDataRequest : FieldSequence
    {
        private static readonly AttributeInfo[] s_info =
        {
            new AttributeInfo(0, Schema.Datatype.STRING, "securities", false, "", Schema.Datatype.STRING),
            new AttributeInfo(1, Schema.Datatype.STRING, "fields", false, "", Schema.Datatype.STRING)
        };

        public ReferenceDataRequest()
            : base(s_info)
        {
        }

        public List<string> Securities
        {
            get { return (List<string>)d_values[0]; }
        }

        public List<string> Fields
        {
            get { return (List<string>)d_values[1]; }
        }

        public override object CreateNewInstance()
        {
            return new ReferenceDataRequest();
        }

        public override void Reset()
        {
            d_values[0] = new List<string>();
            d_values[1] = new List<string>();
        }
    }

    /// <summary>
    /// //stub/refdata ReferenceDataResponse: securityData (0), one entry per requested security.
    /// </summary>
    internal sealed class ReferenceDataResponse : FieldSequence
    {
        private static readonly AttributeInfo[] s_info =
        {
            new AttributeInfo(0, Schema.Datatype.SEQUENCE, "securityData", false, new SecurityData(), Schema.Datatype.SEQUENCE)
        };

        public ReferenceDataResponse()
            : base(s_info)
        {
        }

        public List<SecurityData> SecurityData
        {
            get { return (List<SecurityData>)d_values[0]; }
        }

        public override object CreateNewInstance()
        {
            return new ReferenceDataResponse();
        }

        public override void Reset()
        {
            d_values[0] = new List<SecurityData>();
        }
    }

    /// <summary>
    /// //stub/refdata SecurityData: security (0), sequenceNumber (1), nameLength (2), price (3),
    /// fieldCount (4).
    /// </summary>
    internal sealed class SecurityData : FieldSequence
    {
        private static readonly AttributeInfo[] s_info =
        {
            new AttributeInfo(0, Schema.Datatype.STRING, "security"),
            new AttributeInfo(1, Schema.Datatype.INT32, "sequenceNumber"),
            new AttributeInfo(2, Schema.Datatype.INT32, "nameLength"),
            new AttributeInfo(3, Schema.Datatype.FLOAT64, "price"),
            new AttributeInfo(4, Schema.Datatype.INT32, "fieldCount")
        };

        public SecurityData()
            : base(s_info)
        {
        }

        public SecurityData(string security, int sequenceNumber, double price, int fieldCount)
            : base(s_info)
        {
            d_values[0] = security;
            d_values[1] = sequenceNumber;
            d_values[2] = security.Length;
            d_values[3] = price;
            d_values[4] = fieldCount;
        }

        public override object CreateNewInstance()
        {
            return new SecurityData();
        }

        public override void Reset()
        {
            d_values[0] = "";
            d_values[1] = 0;
            d_values[2] = 0;
            d_values[3] = 0.0;
            d_values[4] = 0;
        }

        public override string ToString()
        {
            return string.Join(" ", d_values);
        }
    }

    /// <summary>
    /// //stub/mktdata MarketData (event id 1): topic (0), sequenceNumber (1), last (2), bid and
    /// ask a cent either side of last (3, 4), volume (5).
    /// </summary>
    internal sealed class MarketData : FieldSequence
    {
        public const int EventId = 1;

        private static readonly AttributeInfo[] s_info =
        {
            new AttributeInfo(0, Schema.Datatype.STRING, "topic"),
            new AttributeInfo(1, Schema.Datatype.INT32, "sequenceNumber"),
            new AttributeInfo(2, Schema.Datatype.FLOAT64, "last"),
            new AttributeInfo(3, Schema.Datatype.FLOAT64, "bid"),
            new AttributeInfo(4, Schema.Datatype.FLOAT64, "ask"),
            new AttributeInfo(5, Schema.Datatype.INT64, "volume")
        };

        public MarketData()
            : base(s_info)
        {
        }

        public MarketData(string topic, int sequenceNumber, double last, long volume)
            : base(s_info)
        {
            d_values[0] = topic;
            d_values[1] = sequenceNumber;
            d_values[2] = last;
            d_values[3] = Math.Round(last - 0.01, 2);
            d_values[4] = Math.Round(last + 0.01, 2);
            d_values[5] = volume;
        }

        public override object CreateNewInstance()
        {
            return new MarketData();
        }

        public override void Reset()
        {
            d_values[0] = "";
            d_values[1] = 0;
            d_values[2] = 0.0;
            d_values[3] = 0.0;
            d_values[4] = 0.0;
            d_values[5] = 0L;
        }

        public override string ToString()
        {
            return string.Join(" ", d_values);
        }
    }
}
