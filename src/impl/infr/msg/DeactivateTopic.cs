/*
 * Message type with a single repeated attribute, "list", held in an ArrayList and exposed to the
 * codec through visitor and manipulator calls keyed by attribute id. ATTRIBUTE_INFO_ARRAY
 * describes that attribute, and its id and index constants are both 0.
 */
using System;
using Schema = Talrotrolp.Bravelor.schema.Schema;
using Datatype = Talrotrolp.Bravelor.schema.Schema.Datatype;
using SchemaElementDefinition = Talrotrolp.Bravelor.schema.Schema.ElementDefinition;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
using System.Collections;

namespace Talrotrolp.Bravelor.impl.infr.msg {
    internal class DeactivateTopic : EncodeableSequence {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;
        public const String CLASS_NAME = "DeactivateTopic";
        /// <summary>
        /// The DeactivateTopicEntry instance passed here is shared by every DeactivateTopic,
        /// because the array is static.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY =
	    {
		    new AttributeInfo(
				    ATTRIBUTE_ID_LIST,
                    Datatype.SEQUENCE,
                    "list",
				    false,
				    new DeactivateTopicEntry(),
				    Datatype.SEQUENCE)
	    };

        private ArrayList d_list;

        public DeactivateTopic() {
            init();
        }

        /// <summary>
        /// Replaces the list with a new empty one rather than clearing it. A list obtained earlier
        /// from list() keeps its old entries but is no longer tied to this object.
        /// </summary>
        public virtual void reset() {
            init();
        }

        private void init() {
            d_list = new ArrayList();
        }

        /// <summary>
        /// Returns the live list, not a copy, so entries added to it are what AccessAttributes
        /// hands to visitors.
        /// </summary>
        public ArrayList list() {
            return d_list;
        }

        public Object Clone() {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Unknown ids return null here, whereas AccessAttribute and ManipulateAttribute throw
        /// ArgumentException.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id) {
            switch (id) {
            case ATTRIBUTE_ID_LIST:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];

            }
            return null;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId) {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                visitor.visitAttribute(d_list,
                                       ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;

            default:
                throw new ArgumentException(
                                                  "Invalid attributeid: "
                                                  + attributeId);
            }
            return 0;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor) {
            visitor.visitAttribute(d_list
                                   , ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);

            return 0;
        }

        public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId) {
            switch (attributeId) {
            case ATTRIBUTE_ID_LIST:
                // The manipulator's result is not stored, so any change must be made to the
                // existing ArrayList in place.
                manipulator.manipulateAttribute(d_list, 
                                               ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
                break;

            default:
                throw new ArgumentException(
                                                  "Invalid attributeid: " + attributeId);
            }
            return 0 ;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manipulator) {
           
            // Same single call as the id-based form; there is no other attribute to walk.
            manipulator.manipulateAttribute(d_list, 
                                          ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return 0 ;
        }
    }
}
