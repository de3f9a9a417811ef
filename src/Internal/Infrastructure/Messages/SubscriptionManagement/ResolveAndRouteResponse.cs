/*
 * Carries the reply to a resolve-and-route request: one ResolveAndRouteResult per entry plus an
 * optional IgnoredConnectivity, exposed to the codec by attribute id. Ids 0 and 1 select the list
 * and the IgnoredConnectivity and also index ATTRIBUTE_INFO_ARRAY. The result list exists after
 * construction or Reset, while IgnoredConnectivity stays null until a setter or a decode by id
 * creates it, so readers of ignoredConnectivity must be ready for null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolveAndRouteResponse : IEncodableSequence
    {
        /// <summary>
        /// Shared by reference with callers: setResultList stores the given list and resultList
        /// returns the same object.
        /// </summary>
        private List<ResolveAndRouteResult> d_resultList;
        private IgnoredConnectivity d_ignoredConnectivity;

        public new readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
        {
         new AttributeInfo(ATTRIBUTE_ID_RESULTLIST,0,"resultList",false, new ResolveAndRouteResult(),Schema.Datatype.SEQUENCE),
         new AttributeInfo(ATTRIBUTE_ID_IGNOREDCONNECTIVITY,0,"ignoredConnectivity", false),
        };

        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// Each id equals its index into ATTRIBUTE_INFO_ARRAY, which is what lets the switches
        /// below use the index constants directly.
        /// </summary>
        private const int ATTRIBUTE_INDEX_RESULTLIST = 0;
        private const int ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY = 1;
        private const int ATTRIBUTE_ID_RESULTLIST = 0;
        private const int ATTRIBUTE_ID_IGNOREDCONNECTIVITY = 1;


        public const string CLASS_NAME = "ResolveAndRouteResponse";


        public ResolveAndRouteResponse()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResolveAndRouteResponse();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_resultList = new List<ResolveAndRouteResult>();
            // Null marks the optional field as absent, whereas the request always allocates its
            // Connectivity.
            d_ignoredConnectivity = null;
        }

        /// <summary>
        /// Unknown ids give null here, while the manipulate and access methods throw
        /// ArgumentException for them.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESULTLIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST];
                case ATTRIBUTE_ID_IGNOREDCONNECTIVITY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY];
            }

            return null;
        }

        /// <summary>
        /// Unlike the by-id path, this passes the current IgnoredConnectivity as it is, which is
        /// null unless it was set or decoded earlier.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<ResolveAndRouteResult>((IList<ResolveAndRouteResult>)d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            manip.manipulateAttribute(d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]);

            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULTLIST:
                    manip.manipulateAttribute<ResolveAndRouteResult>((IList<ResolveAndRouteResult>)d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
                    break;
                case ATTRIBUTE_ID_IGNOREDCONNECTIVITY:
                    // A new object is allocated before the manipulator fills it, so decoding this
                    // attribute turns an absent field into a present one and discards any earlier
                    // value.
                    d_ignoredConnectivity = new IgnoredConnectivity();
                    manip.manipulateAttribute(d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESULTLIST:
                    visitor.visitAttribute<ResolveAndRouteResult>((IList<ResolveAndRouteResult>)d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
                    break;
                case ATTRIBUTE_ID_IGNOREDCONNECTIVITY:
                    visitor.visitAttribute(d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        /// <summary>
        /// Visits the list, then IgnoredConnectivity, which may be null; always returns 0.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<ResolveAndRouteResult>((IList<ResolveAndRouteResult>)d_resultList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESULTLIST]);
            visitor.visitAttribute(d_ignoredConnectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_IGNOREDCONNECTIVITY]);

            return 0;
        }

        public void setResultList(List<ResolveAndRouteResult> value)
        {
            d_resultList = value;
        }

        public List<ResolveAndRouteResult> resultList()
        {
            return d_resultList;
        }

        public void setIgnoredConnectivity(IgnoredConnectivity value)
        {
            d_ignoredConnectivity = value;
        }

        public IgnoredConnectivity ignoredConnectivity()
        {
            return d_ignoredConnectivity;
        }

        /// <summary>
        /// Each result is quoted and followed by a comma; a null IgnoredConnectivity formats as an
        /// empty string between the quotes.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("ResultList = { ");
            foreach (var item in d_resultList)
            {
                stringBuilder.Append(string.Format(" '{0}', ", item));
            }
            stringBuilder.Append("} ");
            stringBuilder.Append(string.Format("IgnoredConnectivity = '{0}' ", d_ignoredConnectivity));
            return stringBuilder.ToString();
        }
    }
}
