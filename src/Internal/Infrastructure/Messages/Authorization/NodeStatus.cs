/*
 * Wraps a single boolean attribute, nodeStatus, as a one-field sequence for the codec. The
 * manipulator and visitor methods pass the field with its entry from ATTRIBUTE_INFO_ARRAY, and the
 * manipulator's return value is written back into the field. The value starts as false after
 * construction or Reset, can be set with setNodeStatus and is read back through credentials().
 */
using System;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Authorization
{
    // <summary>
    //  Class to encode NodeStatus Sequence type
    // </summary>
    internal class NodeStatus : IEncodableSequence
    {
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = new[] 
                                                                {
                                                                     new AttributeInfo(ATTRIBUTE_INDEX_NODE_STATUS
                                                                     ,4
                                                                     ,"nodeStatus"
                                                                     ,false /* optional */
                                                                     )
                                                                }; 
        /// <summary>
        /// False after init; only setNodeStatus and the two manipulate methods change it.
        /// </summary>
        private bool d_nodeStatus;

        // CONSTANTS      
        public const int NUM_ATTRIBUTES = 1;

        public const int ATTRIBUTE_INDEX_NODE_STATUS = 0;

        public const int  ATTRIBUTE_ID_NODE_STATUS = 0;

        public const string CLASS_NAME = "NodeStatus";

        //IEncodableSequence

        public AttributeInfo LookupAttributeInfo(int id)
        {
            // Any id other than 0 yields null here, whereas ManipulateAttribute and
            // AccessAttribute throw ArgumentException for the same id.
            if (id == ATTRIBUTE_ID_NODE_STATUS) return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS];
            return null;
        } 

        // CONSTRUCTOR
        public  NodeStatus()
        {
            init();
        }

        // IEncodable       
        public Object CreateNewInstance()
        {
            return new NodeStatus();
        }

        public void Reset()
        {
            init();
        }

        // IEncodableSequence
        public int ManipulateAttributes(AttributeManipulator manip)
        {                           
            // The field is overwritten with whatever the manipulator returns, which is how a
            // decoded value reaches this object.
            d_nodeStatus = manip.manipulateAttribute(d_nodeStatus,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {                   
            if (ATTRIBUTE_ID_NODE_STATUS == attributeId) {
                d_nodeStatus = manip.manipulateAttribute(d_nodeStatus,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            } else {
                // Example: attributeId 1 throws with the message Invalid attributeid: 1. and
                // leaves d_nodeStatus unchanged.
                throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        // MANIPULATORS
        public void setNodeStatus(bool nodeStatus)
        {
            d_nodeStatus = nodeStatus;
        }

        // ACCESSORS       
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (ATTRIBUTE_ID_NODE_STATUS == attributeId) {
                visitor.visitAttribute(d_nodeStatus,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            } else {
                throw new ArgumentException("Invalid attributeid: " + attributeId + ".");
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {                           
            visitor.visitAttribute(d_nodeStatus,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_NODE_STATUS]);
            return 0;
        }

        /// <summary>
        /// Returns the nodeStatus field itself; no other state is involved.
        /// </summary>
        public bool credentials() {
            return d_nodeStatus;
        }

        private void init()
        {                   
            d_nodeStatus = false;
        }
    }
}
