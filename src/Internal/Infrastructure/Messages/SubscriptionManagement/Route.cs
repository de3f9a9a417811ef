/*
 * Holds one route entry, an integer id and a string uts, and exposes both to the codec layer by
 * attribute id. Callers drive it either one field at a time by id or all fields in one call. Both
 * paths read the same shared ATTRIBUTE_INFO_ARRAY, so the index constants must match that array's
 * order. Reset gives the state of a new instance: id 0 and an empty uts.
 */
using System;

using Talrotrolp.Bravelor;
using Talrotrolp.Bravelor.Internal;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Route : IEncodableSequence
    {
        public Route()
        {
            init();
        }

        public System.Object CreateNewInstance()
        {
            return new Route();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_id = 0;
            d_uts = "";
        }

        /// <summary>
        /// Returns null for any id other than 0 or 1 instead of throwing, unlike
        /// ManipulateAttribute and AccessAttribute, so callers must check the result.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_ID: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID];
                case ATTRIBUTE_ID_UTS: return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS];
                default: return null;
            }
        }
        
        /// <summary>
        /// Handles id first and then uts. Each manipulated value is assigned back, so whatever the
        /// manipulator returns replaces the field. Always returns 0.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_id = manip.manipulateAttribute(d_id, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            d_uts = manip.manipulateAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            return 0;
        }

        /// <summary>
        /// Handles a single field the same way as the bulk call. An unknown id throws
        /// ArgumentException; for example, 2 gives "Invalid attributeid: 2".
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_ID: d_id = manip.manipulateAttribute(d_id, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]); break;
                case ATTRIBUTE_ID_UTS: d_uts = manip.manipulateAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_ID: visitor.visitAttribute(d_id, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]); break;
                case ATTRIBUTE_ID_UTS: visitor.visitAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]); break;
                default: throw new System.ArgumentException("Invalid attributeid: " + attributeId.ToString());
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_id, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_ID]);
            visitor.visitAttribute(d_uts, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_UTS]);
            return 0;
        }

        public void setId(int value)
        {
            d_id = value;
        }
        public int id()
        {
            return d_id;
        }
        public void setUts(string value)
        {
            d_uts = value;
        }
        public string uts()
        {
            return d_uts;
        }

        /// <summary>
        /// For id 5 and uts "ab" this gives "UTS = 'ab', ID = '5'.". A null uts prints as nothing
        /// between the quotes.
        /// </summary>
        public override string ToString()
        {
            return String.Format("UTS = '{0}', ID = '{1}'.",
                d_uts, d_id);
        }

        public const int NUM_ATTRIBUTES = 2;

		/// <summary>
		/// The index constants pick entries from ATTRIBUTE_INFO_ARRAY, while the id constants are
		/// the keys callers pass; both happen to be 0 and 1 here.
		/// </summary>
		private const int ATTRIBUTE_INDEX_ID = 0;
		private const int ATTRIBUTE_INDEX_UTS = 1;

		private const int ATTRIBUTE_ID_ID = 0;
		private const int ATTRIBUTE_ID_UTS = 1;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(
                ATTRIBUTE_ID_ID,
                1,
                "id",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_UTS,
                4,
                "uts",
                false)
        };

        public const string CLASS_NAME = "Route";

        private int d_id;
        private string d_uts;
    };
}
