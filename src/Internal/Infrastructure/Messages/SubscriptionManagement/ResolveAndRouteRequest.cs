/*
 * Holds the body of a resolve-and-route request, a list of ResolveAndRoute entries and a
 * Connectivity value, and exposes both to the codec through attribute ids. Lookups, manipulators
 * and visitors reach the two fields by ids 0 and 1, which also index ATTRIBUTE_INFO_ARRAY, so the
 * bulk methods handle the list first and the connectivity second. A manipulator fills the existing
 * list and Connectivity objects in place, so both must exist before decoding, and the constructor
 * and Reset make sure of that by calling init.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class ResolveAndRouteRequest : IEncodableSequence
    {
        /// <summary>
        /// Shared by reference with callers: setResolveAndRouteList stores the given list and
        /// resolveAndRouteList returns it, with no copy either way.
        /// </summary>
        private List<ResolveAndRoute> d_resolveAndRouteList;
        private Connectivity d_connectivity;

        /// <summary>
        /// One entry per attribute, in the order of the ATTRIBUTE_INDEX constants; the list entry
        /// also passes a ResolveAndRoute instance and Schema.Datatype.SEQUENCE as the description
        /// of its elements.
        /// </summary>
        public new readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
            new AttributeInfo[]
        {
         new AttributeInfo(ATTRIBUTE_ID_RESOLVEANDROUTELIST,0,"resolveAndRouteList",false, new ResolveAndRoute(),Schema.Datatype.SEQUENCE),
         new AttributeInfo(ATTRIBUTE_ID_CONNECTIVITY,0,"connectivity",false),
        };
        public const int NUM_ATTRIBUTES = 2;
        /// <summary>
        /// Each id equals its index, so id 1 reads ATTRIBUTE_INFO_ARRAY[1]; changing one without
        /// the other makes every switch below pick the wrong entry.
        /// </summary>
        private const int ATTRIBUTE_INDEX_RESOLVEANDROUTELIST = 0;
        private const int ATTRIBUTE_INDEX_CONNECTIVITY = 1;
        private const int ATTRIBUTE_ID_RESOLVEANDROUTELIST = 0;
        private const int ATTRIBUTE_ID_CONNECTIVITY = 1;

        public const string CLASS_NAME = "ResolveAndRouteRequest";

        public ResolveAndRouteRequest()
        {
            init();
        }

        public object CreateNewInstance()
        {
            return new ResolveAndRouteRequest();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Fresh objects on every call, so after Reset any list or Connectivity a caller
            // obtained earlier is no longer attached to this request.
            d_resolveAndRouteList = new List<ResolveAndRoute>();
            d_connectivity = new Connectivity();
        }

        /// <summary>
        /// Unknown ids give null rather than an exception, unlike ManipulateAttribute and
        /// AccessAttribute, which throw ArgumentException.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESOLVEANDROUTELIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTELIST];
                case ATTRIBUTE_ID_CONNECTIVITY:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY];
            }

            return null;
        }

        /// <summary>
        /// The list is handled before the connectivity, in index order, and the return value is
        /// always 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute<ResolveAndRoute>((IList<ResolveAndRoute>)d_resolveAndRouteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTELIST]);
            manip.manipulateAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);

            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVEANDROUTELIST:
                    manip.manipulateAttribute<ResolveAndRoute>((IList<ResolveAndRoute>)d_resolveAndRouteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTELIST]);
                    break;
                case ATTRIBUTE_ID_CONNECTIVITY:
                    manip.manipulateAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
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
                case ATTRIBUTE_ID_RESOLVEANDROUTELIST:
                    visitor.visitAttribute<ResolveAndRoute>((IList<ResolveAndRoute>)d_resolveAndRouteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTELIST]);
                    break;
                case ATTRIBUTE_ID_CONNECTIVITY:
                    visitor.visitAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }

            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute<ResolveAndRoute>((IList<ResolveAndRoute>)d_resolveAndRouteList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVEANDROUTELIST]);
            visitor.visitAttribute(d_connectivity, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_CONNECTIVITY]);

            return 0;
        }

        public void setResolveAndRouteList(List<ResolveAndRoute> value)
        {
            d_resolveAndRouteList = value;
        }

        public List<ResolveAndRoute> resolveAndRouteList()
        {
            return d_resolveAndRouteList;
        }

        /// <summary>
        /// Replaces the current connectivity instead of extending it: each string becomes one
        /// Reachable whose choice is set through makePointOfPresenceId, added in input order, so
        /// {"a","b"} yields two entries, a then b, and an empty sequence yields an empty
        /// Connectivity. A null argument throws when the foreach starts, after the old value has
        /// already been replaced.
        /// </summary>
        public void SetConnectivityFromList(IEnumerable<string> connectivity)
        {
            d_connectivity = new Connectivity();

            foreach (var item in connectivity)
            {
                var reachable = new Reachable();
                reachable.choice().makePointOfPresenceId(item);
                d_connectivity.reachableList().Add(reachable);
            }
        }

        public Connectivity connectivity()
        {
            return d_connectivity;
        }

        /// <summary>
        /// Each entry appears in single quotes inside braces, followed by the connectivity in
        /// brackets; the entry text comes from each ResolveAndRoute's own ToString.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("ResolveAndRouteRequest = { ");
            foreach (var item in d_resolveAndRouteList)
            {
                stringBuilder.Append(string.Format(" '{0}' ", item));
            }
            stringBuilder.Append("} ");
            stringBuilder.Append(string.Format("Connectivity = [{0}] ", d_connectivity));
            return stringBuilder.ToString();
        }
    }
}
