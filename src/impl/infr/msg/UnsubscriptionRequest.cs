/*
 * Message holding a single list-of-long attribute, exposed to the codec through the
 * EncodeableSequence visitor and manipulator methods. Attribute id 0 and array index 0 both select
 * that list. Any other id gives null from LookupAttributeInfo and an ArgumentException from the
 * single-attribute methods. The list is created empty by the constructor and replaced by reset.
 */
using System;
using System.Collections.Generic;
 
using Schema;
using Talrotrolp.Bravelor.impl.infr.io;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
 
namespace Talrotrolp.Bravelor.impl.infr.msg {
    internal class UnsubscriptionRequest : EncodeableSequence {
        public const int NUM_ATTRIBUTES = 1;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE = 0;
        /// <summary>
        /// The only descriptor; both the id constant and the index constant select element 0.
        /// </summary>
        public static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0, 
                              0, 
                              "subscriptionResult", 
                              false, 
                              0L, 
                              Schema.Datatype.INT64),
        };	
        public const int ATTRIBUTE_ID_SUBSCRIPTIONHANDLE = 0;

        public const string CLASS_NAME = "UnsubscriptionRequest";

        private List<long> d_subscriptionHandle;
        
        public AttributeInfo LookupAttributeInfo(int id) {
		switch(id) {
		case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE: {
			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE];
		}
		}
		return null;
        }
        
        public UnsubscriptionRequest() {
            init();
        }
        
        public virtual System.Object Clone() {
            return null;
        }        
        
        public void reset() {
            init();
        }
        
        /// <summary>
        /// The list is passed to the manipulator and no result is assigned back, so decoding must
        /// fill this same list object in place. The method returns 0 when the id is handled.
        /// </summary>
        public virtual int ManipulateAttribute(AttributeManipulator manip, 
                                               int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE: {
            manip.manipulateAttribute<long>(d_subscriptionHandle, 
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
        } break;
        default: {
            throw new System.ArgumentException("Invalid attributeid: "+attributeId);
        }
        }
        
        return 0;
        }

        /// <summary>
        /// Does the same as ManipulateAttribute for id 0, the only attribute.
        /// </summary>
        public virtual int ManipulateAttributes(AttributeManipulator manip) {
            manip.manipulateAttribute<long>(d_subscriptionHandle, 
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
        return 0;
        }

        /// <summary>
        /// Hands the live list to the visitor, so the visitor sees the current contents rather than
        /// a snapshot.
        /// </summary>
        public virtual int AccessAttribute(AttributeVisitor visitor, 
                                           int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_SUBSCRIPTIONHANDLE: {
            visitor.visitAttribute<long>(d_subscriptionHandle, 
                                      ATTRIBUTE_INFO_ARRAY[
                                               ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
        } break;
        default: {
            throw new System.ArgumentException("Invalid attributeid: "+attributeId);
        }
        }

        return 0;
        }
        
        public virtual int AccessAttributes(AttributeVisitor visitor) {
        
            visitor.visitAttribute<long>(d_subscriptionHandle, 
                                      ATTRIBUTE_INFO_ARRAY[
                                               ATTRIBUTE_INDEX_SUBSCRIPTIONHANDLE]);
        return 0;
        }

        /// <summary>
        /// Returns the live list, so callers can add handles to it before encoding. After reset the
        /// message holds a different list object.
        /// </summary>
        public List<long> subscriptionHandle() {
            return d_subscriptionHandle;
        }

        /// <summary>
        /// A new list is created rather than clearing the old one, so a list handed out earlier
        /// keeps its contents.
        /// </summary>
        private void init() {
                    d_subscriptionHandle = new List<long>();
            
        }
    }
}
