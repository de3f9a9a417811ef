/*
 * Combines a DataSet with an optional RouteSuccess as a two-attribute codec sequence. The DataSet
 * always exists after init, while the RouteSuccess starts as null. It is created only through
 * setRouteResult or when ManipulateAttribute is called for its id. Both objects reach the
 * manipulator or visitor by reference and are not reassigned there, apart from that targeted
 * creation.
 */
using System;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class RoutedStream : IEncodableSequence
    {
        public RoutedStream()
        {
            init();
        }

        public System.Object CreateNewInstance()
        {
            return new RoutedStream();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Reset swaps in a new DataSet, so a reference obtained earlier from dataSet() no
            // longer belongs to this stream.
            d_dataSet = new DataSet();
            d_routeResult = null;
        }

        /// <summary>
        /// Unknown ids give null, whereas the manipulate and access methods throw ArgumentException
        /// instead.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_DATASET: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASET];
                case ATTRIBUTE_ID_ROUTERESULT: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERESULT];
                default: return null;
            }
        }
        
        /// <summary>
        /// Forwards d_routeResult as it is, so after Reset the second attribute reaches the
        /// manipulator as null.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute((IEncodable)d_dataSet, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASET]);
            manip.manipulateAttribute((IEncodable)d_routeResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERESULT]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_DATASET: manip.manipulateAttribute((IEncodable)d_dataSet, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASET]); break;
                // Creates a new RouteSuccess before manipulating, discarding any value set
                // earlier. After this the field is non-null.
                case ATTRIBUTE_ID_ROUTERESULT: d_routeResult = new RouteSuccess(); manip.manipulateAttribute((IEncodable)d_routeResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERESULT]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Visits the stored objects without creating them, so an absent RouteSuccess is visited as
        /// null.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_DATASET: visitor.visitAttribute((IEncodable)d_dataSet, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASET]); break;
                case ATTRIBUTE_ID_ROUTERESULT: visitor.visitAttribute((IEncodable)d_routeResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERESULT]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute((IEncodable)d_dataSet, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_DATASET]);
            visitor.visitAttribute((IEncodable)d_routeResult, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ROUTERESULT]);
            return 0;
        }

        public void setDataSet(DataSet value)
        {
            d_dataSet = value;
        }
        public DataSet dataSet()
        {
            return d_dataSet;
        }
        /// <summary>
        /// Setting null returns the field to its post-Reset state.
        /// </summary>
        public void setRouteResult(RouteSuccess value)
        {
            d_routeResult = value;
        }
        public RouteSuccess routeResult()
        {
            return d_routeResult;
        }

        /// <summary>
        /// A null route result formats as empty, giving "RouteResult = '' " after the Dataset part.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append(String.Format("Dataset = '{0}' ", d_dataSet));
            builder.Append(String.Format("RouteResult = '{0}' ", d_routeResult));

            return builder.ToString();
        }

        public const int NUM_ATTRIBUTES = 2;

		private const int ATTRIBUTE_INDEX_DATASET = 0;
		private const int ATTRIBUTE_INDEX_ROUTERESULT = 1;

		private const int ATTRIBUTE_ID_DATASET = 0;
		private const int ATTRIBUTE_ID_ROUTERESULT = 1;

        /// <summary>
        /// Both entries use the short form with no extra datatype arguments. Lookups index this
        /// array by the index constants, so its order must match them.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_DATASET,
                0,
                "dataSet",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_ROUTERESULT,
                0,
                "routeResult",
                false)
        };

        public const string CLASS_NAME = "RoutedStream";

        private DataSet d_dataSet;
        private RouteSuccess d_routeResult;
    };
}
