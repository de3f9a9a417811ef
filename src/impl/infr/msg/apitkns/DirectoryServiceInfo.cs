/*
 * Two-string message, userId and propertyName, exposed to the codec through the EncodeableSequence
 * visitor and manipulator methods. Attribute ids equal array indexes: 0 selects userId and 1
 * selects propertyName. Bulk access and manipulation handle them in that order. Unknown ids give
 * null from LookupAttributeInfo and an ArgumentException from the single-attribute methods. Both
 * strings start empty rather than null, and reset restores that.
 */
using System;
using Schema;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;
namespace Talrotrolp.Bravelor.impl.infr.msg.apitkns {
    internal sealed class DirectoryServiceInfo : EncodeableSequence {
        /// <summary>
        /// Each descriptor's position in this array is what the ATTRIBUTE_INDEX constants point at,
        /// so reordering the array means changing those constants too.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0, 
                              4, 
                              "userId", 
                              false), 
            new AttributeInfo(1, 
                              4, 
                              "propertyName", 
                              false), 
        };	
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_INDEX_USERID = 0;
        public const int ATTRIBUTE_INDEX_PROPERTYNAME = 1;
        public const int ATTRIBUTE_ID_USERID = 0;
        public const int ATTRIBUTE_ID_PROPERTYNAME = 1;
        public const string CLASS_NAME = "DirectoryServiceInfo";

        private string d_userId;
        private string d_propertyName;

        /// <summary>
        /// Returns null rather than throwing for any id other than 0 or 1.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id) {
		switch(id) {
		case ATTRIBUTE_ID_USERID: {
			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID];
		}
		case ATTRIBUTE_ID_PROPERTYNAME: {
			return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME];
		}
		}
		return null;
        }
        
        public DirectoryServiceInfo() {
            init();
        }
        
        public object Clone() {
            throw new NotSupportedException();
        }        
        
        public void reset() {
            init();
        }
        
        /// <summary>
        /// The manipulator returns the new value, which replaces the field, so the strings are
        /// swapped rather than edited in place. userId is handled before propertyName, matching the
        /// descriptor array.
        /// </summary>
        public int ManipulateAttributes(AttributeManipulator manip) {
            d_userId =  manip.manipulateAttribute(d_userId,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_USERID]);
            d_propertyName =  manip.manipulateAttribute(d_propertyName,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_PROPERTYNAME]);
        return 0;
        }

        /// <summary>
        /// Handles one attribute in the same way as ManipulateAttributes. It returns 0 when
        /// handled; failure shows only as the exception.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_USERID: {
            d_userId = manip.manipulateAttribute(d_userId,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_USERID]);
        } break;
        case ATTRIBUTE_ID_PROPERTYNAME: {
            d_propertyName = manip.manipulateAttribute(d_propertyName,
                                         ATTRIBUTE_INFO_ARRAY[
                                                  ATTRIBUTE_INDEX_PROPERTYNAME]);
        } break;
        default: {
            throw new System.ArgumentException("Invalid attributeid: "+attributeId);
        }
        }
        return 0;
        }
        
        /// <summary>
        /// No null check, so a null set here reaches visitors and manipulators as null.
        /// </summary>
        public void setUserID(string value) {
            d_userId = value;
        }
        
        public void setPropertyName(string value) {
            d_propertyName = value;
        }

        /// <summary>
        /// Passes the current value to the visitor; the field itself is not changed.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId) {
        switch (attributeId) {
        case ATTRIBUTE_ID_USERID: {
            visitor.visitAttribute(d_userId, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID]);
        } break;
        case ATTRIBUTE_ID_PROPERTYNAME: {
            visitor.visitAttribute(d_propertyName, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME]);
        } break;
        default: {
            throw new System.ArgumentException("Invalid attributeid: "+attributeId);
        }
        }
        return 0;
        }
        
        /// <summary>
        /// Visits userId and then propertyName, in the same order as the descriptor array.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor) {
        
            visitor.visitAttribute(d_userId, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_USERID]);
        
            visitor.visitAttribute(d_propertyName, 
                                      ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_PROPERTYNAME]);
        return 0;
        }

        public string userId() {
            return d_userId;
        }

        public string propertyName() {
            return d_propertyName;
        }

        /// <summary>
        /// Empty strings mean a message that was never filled still hands non-null values to
        /// visitors.
        /// </summary>
        private void init() {
        
            d_userId = "";
        
            d_propertyName = "";
            
        }
    }
}
