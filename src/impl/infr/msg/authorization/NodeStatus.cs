/*
 * An encodeable sequence carrying one boolean attribute, id 0 at index 0 of ATTRIBUTE_INFO_ARRAY.
 * Visitors read it through AccessAttribute or AccessAttributes, and manipulators replace it
 * through ManipulateAttribute or ManipulateAttributes. The single-attribute methods throw
 * ArgumentException for any other id, while LookupAttributeInfo returns null. The flag starts
 * false, reset restores that value, and credentials returns it.
 */
using System;

using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg.authorization
{
    class NodeStatus: EncodeableSequence
    {
        // Public constants:
        public const int NUM_ATTRIBUTES = 1;
        /// <summary>
        /// The index selects from ATTRIBUTE_INFO_ARRAY, while the id is what callers pass in; both
        /// are 0 here.
        /// </summary>
        public const int ATTRIBUTE_INDEX_NODE_STATUS = 0;
        public const int ATTRIBUTE_ID_NODE_STATUS = 0;
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(ATTRIBUTE_ID_NODE_STATUS, 4,
                              "nodeStatus",false)};

        public const String CLASS_NAME = "NodeStatus";
        
        // Private members:
        private bool d_nodeStatus;

        // Public interface
        public AttributeInfo LookupAttributeInfo(int id){
          switch(id){
            case ATTRIBUTE_ID_NODE_STATUS:
                return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS];
            default:
                return null;
          }
        }

        //Constructor
        public NodeStatus() 
        {
            init();
        }
        public object Clone()
        {
            // Always throws, so instances cannot be cloned.
            throw new NotSupportedException();
        }
        public void reset() 
        {
            init();
        }
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The manipulator's return value is written back, so a manipulator can replace the
            // field.
            d_nodeStatus = manip.manipulateAttribute(d_nodeStatus, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            return 0;
        }
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
          switch(attributeId){
          case ATTRIBUTE_ID_NODE_STATUS:
            d_nodeStatus = manip.manipulateAttribute(d_nodeStatus, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            break;
          default:
            // For example, id 1 gives "Invalid attributeid: 1."
            throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
          }
          return 0;
        }
        public void setNodeStatus(bool nodeStatus) 
        {
            d_nodeStatus = nodeStatus;
        }
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
          switch(attributeId){
          case ATTRIBUTE_ID_NODE_STATUS:
            visitor.visitAttribute(d_nodeStatus, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            break;
          default:
            throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
          }
          return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
          // Visits the only attribute, and the result is always 0.
          visitor.visitAttribute(d_nodeStatus, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
          return 0;

        }
        public bool credentials() 
        {
            return d_nodeStatus;
        }
        private void init() {
            // Shared by the constructor and reset, so both give the same starting state.
            d_nodeStatus = false;
        }
    }
}
