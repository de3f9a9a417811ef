/*
 * Holds an update-streams message: a list of UpdateRoute entries, a list of UpdateResolution
 * entries and a Connectivity object, exposed to the codec through IEncodableSequence. Attribute
 * IDs 0 to 2 map to the ATTRIBUTE_INFO_ARRAY slots with the same numbers, and the methods index
 * the array with the literals 0, 1 and 2. No manipulator call stores its return value, so decoding
 * has to fill the existing lists and Connectivity object in place. init and Reset allocate fresh,
 * empty containers, which gives a manipulator non-null targets.
 */
using System;
using System.Collections.Generic;
using Datetime = Talrotrolp.Bravelor.Datetime;
using Name = Talrotrolp.Bravelor.Name;

#pragma warning disable 219
#pragma warning disable 162

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class UpdateStreams : Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 3;

        private const int ATTRIBUTE_INDEX_REROUTELIST = 0;
        private const int ATTRIBUTE_INDEX_RERESOLVELIST = 1;
        private const int ATTRIBUTE_INDEX_CONNECTIVITY = 2;

        private const int ATTRIBUTE_ID_REROUTELIST = 0;
        private const int ATTRIBUTE_ID_RERESOLVELIST = 1;
        private const int ATTRIBUTE_ID_CONNECTIVITY = 2;

        /// <summary>
        /// The two list entries also pass a new element instance and Schema.Datatype.SEQUENCE. The
        /// array is static, so each of these instances is created once and shared by every
        /// UpdateStreams.
        /// </summary>
        public static readonly Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo[]{
        new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_REROUTELIST, 0, "rerouteList", false, new UpdateRoute(), Schema.Datatype.SEQUENCE),
        new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_RERESOLVELIST, 0, "reresolveList", false, new UpdateResolution(), Schema.Datatype.SEQUENCE),
        new Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo(ATTRIBUTE_ID_CONNECTIVITY, 0, "connectivity", false)
            };

        /// <summary>
        /// After init none of these is null, but the setters store whatever the caller passes,
        /// including null.
        /// </summary>
        private System.Collections.Generic.List<UpdateRoute> d_rerouteList;
        private System.Collections.Generic.List<UpdateResolution> d_reresolveList;
        private Connectivity d_connectivity;

        public const string CLASS_NAME = "UpdateStreams";

        public UpdateStreams()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new UpdateStreams();
        }

        public void Reset()
        {
            init();
        }

        /// <summary>
        /// Replaces the containers rather than clearing them, so lists obtained earlier through
        /// rerouteList() or reresolveList() keep their contents after Reset.
        /// </summary>
        private void init()
        {
            d_rerouteList = new System.Collections.Generic.List<UpdateRoute>();
            d_reresolveList = new System.Collections.Generic.List<UpdateResolution>();
            d_connectivity = new Connectivity();
        }

        /// <summary>
        /// Unknown IDs yield null rather than an exception.
        /// </summary>
        public Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_REROUTELIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REROUTELIST];
                case ATTRIBUTE_ID_RERESOLVELIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RERESOLVELIST];
                case ATTRIBUTE_ID_CONNECTIVITY: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY];
                default: return null;
            }
        }

        /// <summary>
        /// Manipulates the fields in ID order: reroute list, reresolve list, then connectivity. The
        /// manipulator's return values are ignored, and the result is always 0.
        /// </summary>
        public int ManipulateAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_rerouteList, ATTRIBUTE_INFO_ARRAY[0]);
            manip.manipulateAttribute(d_reresolveList, ATTRIBUTE_INFO_ARRAY[1]);
            manip.manipulateAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[2]);
            return 0;
        }

        /// <summary>
        /// An unknown ID throws ArgumentException before the manipulator is called.
        /// </summary>
        public int ManipulateAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_REROUTELIST: manip.manipulateAttribute(d_rerouteList, ATTRIBUTE_INFO_ARRAY[0]); break;
                case ATTRIBUTE_ID_RERESOLVELIST: manip.manipulateAttribute(d_reresolveList, ATTRIBUTE_INFO_ARRAY[1]); break;
                case ATTRIBUTE_ID_CONNECTIVITY: manip.manipulateAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[2]); break;
                default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        /// <summary>
        /// An unknown ID throws ArgumentException before the visitor is called.
        /// </summary>
        public int AccessAttribute(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_REROUTELIST: visitor.visitAttribute(d_rerouteList, ATTRIBUTE_INFO_ARRAY[0]); break;
                case ATTRIBUTE_ID_RERESOLVELIST: visitor.visitAttribute(d_reresolveList, ATTRIBUTE_INFO_ARRAY[1]); break;
                case ATTRIBUTE_ID_CONNECTIVITY: visitor.visitAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[2]); break;
                default: throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }

        public int AccessAttributes(Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable.AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_rerouteList, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_reresolveList, ATTRIBUTE_INFO_ARRAY[1]);
            visitor.visitAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[2]);
            return 0;
        }

        /// <summary>
        /// Stores the caller's list reference itself, so the caller's later changes to that list
        /// show up when this message is encoded.
        /// </summary>
        public void setRerouteList(System.Collections.Generic.List<UpdateRoute> value)
        {
            d_rerouteList = value;
        }
        public System.Collections.Generic.List<UpdateRoute> rerouteList()
        {
            return d_rerouteList;
        }

        public void setReresolveList(System.Collections.Generic.List<UpdateResolution> value)
        {
            d_reresolveList = value;
        }
        public System.Collections.Generic.List<UpdateResolution> reresolveList()
        {
            return d_reresolveList;
        }

        public void setConnectivity(Connectivity value)
        {
            d_connectivity = value;
        }
        public Connectivity connectivity()
        {
            return d_connectivity;
        }
    }
}
