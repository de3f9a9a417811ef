/*
 * Message with three attributes, an int reason plus optional bpuid (long) and source (int),
 * exposed to the codec through the EncodeableSequence visitor and manipulator methods. Ids equal
 * array indexes 0 to 2, and bulk access and manipulation go in that order. Unknown ids give null
 * from LookupAttributeInfo and an ArgumentException from the single-attribute methods. reset
 * returns reason to 0 and the optional fields to null, so only bpuid and source can be told apart
 * as absent versus zero.
 */
using System;
using Schema;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
namespace Talrotrolp.Bravelor.impl.infr.msg.authorization {
    internal class AuthorizationRevokedValue : EncodeableSequence {
        /// <summary>
        /// Each descriptor's position here is what the ATTRIBUTE_INDEX constants select, so entries
        /// cannot be reordered without changing those constants.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0, 
                              1, 
                              "reason", 
                              false), 
            new AttributeInfo(1, 
                              1, 
                              "bpuid", 
                              true), 
            new AttributeInfo(2, 
                              1, 
                              "source", 
                              false), 
        };	
        public const int NUM_ATTRIBUTES = 3;
        public const int ATTRIBUTE_INDEX_REASON = 0;
        public const int ATTRIBUTE_INDEX_BPUID = 1;
        public const int ATTRIBUTE_INDEX_SOURCE = 2;
        public const int ATTRIBUTE_ID_REASON = 0;
        public const int ATTRIBUTE_ID_BPUID = 1;
        public const int ATTRIBUTE_ID_SOURCE = 2;
        public const string CLASS_NAME = "AuthorizationRevokedValue";

        /// <summary>
        /// A plain int, so a missing reason cannot be told apart from 0.
        /// </summary>
        private int d_reason;
        /// <summary>
        /// Nullable: null means the value has not been set or decoded.
        /// </summary>
        private long? d_bpuid;
        private int? d_source;

        /// <summary>
        /// Returns null rather than throwing for any id outside 0 to 2.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id) {
		switch(id) {
		case ATTRIBUTE_ID_REASON: {
			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON];
		}
		case ATTRIBUTE_ID_BPUID: {
			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID];
		}
		case ATTRIBUTE_ID_SOURCE: {
			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE];
		}
		}
		return null;
        }
        
        public AuthorizationRevokedValue() {
            init();
        }
        
        public object Clone() {
            throw new NotSupportedException();
        }        
        
        public void reset() {
            init();
        }
        
        /// <summary>
        /// Each call returns the new value, which replaces the field. For the nullable fields, a
        /// null result leaves the attribute absent.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) {
            d_reason =  manip.manipulateAttribute(d_reason,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_REASON]);
            d_bpuid =  manip.manipulateAttribute(d_bpuid,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_BPUID]);
            d_source =  manip.manipulateAttribute(d_source,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_SOURCE]);
        return 0;
        }

        /// <summary>
        /// Handles one attribute in the same way as ManipulateAttributes and returns 0 when the id
        /// is handled.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_REASON: {
            d_reason =  manip.manipulateAttribute(d_reason,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_REASON]);
        } break;
        case ATTRIBUTE_ID_BPUID: {
            d_bpuid =  manip.manipulateAttribute(d_bpuid,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_BPUID]);
        } break;
        case ATTRIBUTE_ID_SOURCE: {
            d_source =  manip.manipulateAttribute(d_source,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_SOURCE]);
        } break;
        default: {
            // The thrown message ends with a period, unlike the otherwise identical messages in
            // the sibling message classes.
            throw new System.ArgumentException("Invalid attributeid: "+attributeId+".");
        }
        }
        return 0;
        }

        /// <summary>
        /// Hands the current value to the visitor; for bpuid and source, null reaches the visitor
        /// as it is.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_REASON: {
            visitor.visitAttribute(d_reason, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
        } break;
        case ATTRIBUTE_ID_BPUID: {
            visitor.visitAttribute(d_bpuid, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
        } break;
        case ATTRIBUTE_ID_SOURCE: {
            visitor.visitAttribute(d_source, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
        } break;
        default: {
            throw new System.ArgumentException("Invalid attributeid: "+attributeId+".");
        }
        }
        return 0;
        }
        
        /// <summary>
        /// Visits reason, bpuid and source in descriptor order, including null optional values.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor) {
        
            visitor.visitAttribute(d_reason, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_REASON]);
        
            visitor.visitAttribute(d_bpuid, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_BPUID]);
        
            visitor.visitAttribute(d_source, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_SOURCE]);
        return 0;
        }

        public int reason() {
            return d_reason;
        }

        /// <summary>
        /// Callers should check HasValue first; the value is null after construction or reset.
        /// </summary>
        public long? bpuid() {
            return d_bpuid;
        }

        public int? source() {
            return d_source;
        }

        /// <summary>
        /// Defaults: reason is 0, and bpuid and source are unset.
        /// </summary>
        private void init() {
        
            d_reason = 0;
        
            d_bpuid = null;
        
            d_source = null;
            
        }
    }
}
