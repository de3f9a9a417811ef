/*
 * Bundles a list of Route entries with one Connectivity object as a two-attribute codec sequence.
 * The list and the Connectivity are handed to the manipulator or visitor by reference and are
 * never reassigned, so anything written into them has to fill the existing objects in place. A new
 * instance, and one after Reset, holds an empty list and a new default Connectivity rather than
 * nulls. Both fields therefore stay non-null unless a setter stores null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class RouteRequest : IEncodableSequence
    {
        public RouteRequest()
        {
            init();
        }

        public System.Object CreateNewInstance()
        {
            return new RouteRequest();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Reset builds new objects instead of clearing the old ones. A list obtained earlier
            // through routeList() keeps its contents but is no longer attached to this request.
            d_routeList = new List<Route>();
            d_connectivity = new Connectivity();
        }

        /// <summary>
        /// Unknown ids yield null here, but they throw ArgumentException in ManipulateAttribute and
        /// AccessAttribute.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_ROUTELIST: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTELIST];
                case ATTRIBUTE_ID_CONNECTIVITY: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY];
                default: return null;
            }
        }
        
        /// <summary>
        /// The list goes through the generic overload typed by Route, and the Connectivity goes
        /// through the IEncodable overload. Neither call's result is stored, unlike the value
        /// fields in Route. Always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<Route>(d_routeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTELIST]);
            manip.manipulateAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_ROUTELIST: manip.manipulateAttribute<Route>(d_routeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTELIST]); break;
                case ATTRIBUTE_ID_CONNECTIVITY: manip.manipulateAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_ROUTELIST: visitor.visitAttribute<Route>(d_routeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTELIST]); break;
                case ATTRIBUTE_ID_CONNECTIVITY: visitor.visitAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<Route>(d_routeList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTELIST]);
            visitor.visitAttribute((IEncodable)d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
            return 0;
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes the caller makes to that list show up
        /// in this request.
        /// </summary>
        public void setRouteList(List<Route> value)
        {
            d_routeList = value;
        }
        public List<Route> routeList()
        {
            return d_routeList;
        }
        public void setConnectivity(Connectivity value)
        {
            d_connectivity = value;
        }
        public Connectivity connectivity()
        {
            return d_connectivity;
        }

        /// <summary>
        /// Iterates the list directly, so a null list stored through setRouteList makes this throw.
        /// Each route is wrapped as " '...' ", so an empty list prints "RouteList = { } " followed
        /// by the Connectivity part.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append("RouteList = { ");
            foreach (Route element in d_routeList)
            {
                builder.Append(String.Format(" '{0}' ", element));
            }
            builder.Append("} ");
            builder.Append(String.Format("Connectivity = '{0}' ", d_connectivity));

            return builder.ToString();
        }

        public const int NUM_ATTRIBUTES = 2;

		private const int ATTRIBUTE_INDEX_ROUTELIST = 0;
		private const int ATTRIBUTE_INDEX_CONNECTIVITY = 1;

		private const int ATTRIBUTE_ID_ROUTELIST = 0;
		private const int ATTRIBUTE_ID_CONNECTIVITY = 1;

        /// <summary>
        /// The routeList entry carries a default Route and Schema.Datatype.SEQUENCE in addition to
        /// its id and name, while the connectivity entry uses the shorter form. Entry order must
        /// follow the index constants.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_ROUTELIST,
                0,
                "routeList",
                false,
                new Route(),
                Schema.Datatype.SEQUENCE),
            new AttributeInfo(
                ATTRIBUTE_ID_CONNECTIVITY,
                0,
                "connectivity",
                false)
        };

        public const string CLASS_NAME = "RouteRequest";

        private List<Route> d_routeList;
        private Connectivity d_connectivity;
    };
}
