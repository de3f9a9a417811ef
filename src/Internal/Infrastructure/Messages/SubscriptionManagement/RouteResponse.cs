/*
 * Carries a list of RouteResult entries and an optional IgnoredConnectivity. init always creates
 * the list empty, but the IgnoredConnectivity starts as null. It is created only when a caller
 * sets it or when ManipulateAttribute is asked for that attribute by id. The paths therefore
 * differ: the bulk manipulate call and both access methods pass the field as it is, null included.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class RouteResponse : IEncodableSequence
    {
        public RouteResponse()
        {
            init();
        }

        public System.Object CreateNewInstance()
        {
            return new RouteResponse();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Reset replaces the list object, so lists handed out earlier by resultList() are no
            // longer tied to this response.
            d_resultList = new List<RouteResult>();
            d_ignoredConnectivity = null;
        }

        /// <summary>
        /// Returns null for unknown ids, whereas the manipulate and access methods throw
        /// ArgumentException for the same input.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESULTLIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST];
                case ATTRIBUTE_ID_IGNOREDCONNECTIVITY: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY];
                default: return null;
            }
        }
        
        /// <summary>
        /// Passes d_ignoredConnectivity unchanged, so after Reset the manipulator receives a null
        /// cast to IEncodable for the second attribute.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<RouteResult>(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            manip.manipulateAttribute((IEncodable)d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_RESULTLIST: manip.manipulateAttribute<RouteResult>(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]); break;
                // A new IgnoredConnectivity is assigned before the manipulator sees it. Any object
                // set earlier is dropped, and the field is non-null from here on.
                case ATTRIBUTE_ID_IGNOREDCONNECTIVITY: d_ignoredConnectivity = new IgnoredConnectivity(); manip.manipulateAttribute((IEncodable)d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Visits the current field without creating one, so an absent IgnoredConnectivity is
        /// visited as null.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_RESULTLIST: visitor.visitAttribute<RouteResult>(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]); break;
                case ATTRIBUTE_ID_IGNOREDCONNECTIVITY: visitor.visitAttribute((IEncodable)d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<RouteResult>(d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            visitor.visitAttribute((IEncodable)d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]);
            return 0;
        }

        public void setResultList(List<RouteResult> value)
        {
            d_resultList = value;
        }
        public List<RouteResult> resultList()
        {
            return d_resultList;
        }
        /// <summary>
        /// Passing null here returns this field to the state init leaves it in.
        /// </summary>
        public void setIgnoredConnectivity(IgnoredConnectivity value)
        {
            d_ignoredConnectivity = value;
        }
        public IgnoredConnectivity ignoredConnectivity()
        {
            return d_ignoredConnectivity;
        }

        /// <summary>
        /// A null IgnoredConnectivity formats as an empty string, giving "IgnoredConnectivity = ''
        /// ". A null result list, by contrast, makes the foreach throw.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("ResultList = { ");
            foreach (RouteResult element in d_resultList)
            {
                builder.Append(String.Format(" '{0}' ", element));
            }
            builder.Append("} ");
            builder.Append(String.Format("IgnoredConnectivity = '{0}' ", d_ignoredConnectivity));

            return builder.ToString();
        }

        public const int NUM_ATTRIBUTES = 2;

		private const int ATTRIBUTE_INDEX_RESULTLIST = 0;
		private const int ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY = 1;

		private const int ATTRIBUTE_ID_RESULTLIST = 0;
		private const int ATTRIBUTE_ID_IGNOREDCONNECTIVITY = 1;

        /// <summary>
        /// Only the resultList entry carries a default RouteResult and Schema.Datatype.SEQUENCE.
        /// Keep the entries in index-constant order.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_RESULTLIST,
                0,
                "resultList",
                false,
                new RouteResult(),
                Schema.Datatype.SEQUENCE),
            new AttributeInfo(
                ATTRIBUTE_ID_IGNOREDCONNECTIVITY,
                0,
                "ignoredConnectivity",
                false)
        };

        public const string CLASS_NAME = "RouteResponse";

        private List<RouteResult> d_resultList;
        private IgnoredConnectivity d_ignoredConnectivity;
    };
}
