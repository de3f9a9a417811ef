/*
 * Models a resubscription request with two attributes: a resolve-required flag and a list of
 * resubscription entries. A static descriptor table, with index 0 for the flag and index 1 for the
 * list, is paired with each field whenever a visitor reads the message or a manipulator writes it.
 * Ids equal indexes, so each lookup maps one to one. The bool is passed by value, so manipulation
 * stores the returned value back into d_resolveRequired, while the list is passed as the same
 * ArrayList object. Construction and reset both restore a false flag and a new empty list, and
 * cloning throws NotSupportedException.
 */
using System;
using System.Collections;
using Talrotrolp.Bravelor.impl.infr.codec.encodeable;

namespace Talrotrolp.Bravelor.impl.infr.msg
{
    /// <summary>
    /// Encapsulates a resubscription request from the API library to the broker.
    /// This message is created and sent by the API library when the user
    /// re-subscribes a Subscription.
    /// </summary>
    internal sealed class ResubscriptionRequest : EncodeableSequence, Encodeable, System.ICloneable
    {
        #region Static Members
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_INDEX_RESOLVE_REQUIRED = 0;
        public const int ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST = 1;

        public const int ATTRIBUTE_ID_RESOLVE_REQUIRED = 0;
        public const int ATTRIBUTE_ID_RESUBSCRIPTION_LIST = 1;

        public const string CLASS_NAME = "ResubscriptionRequest";

        /// <summary>
        /// The flag uses the XML element attribute formatting mode. The list entry instead uses the
        /// traditional auto mode and marks the attribute as an array of SEQUENCE elements, with a
        /// new Resubscription as its element object.
        /// </summary>
        public static readonly AttributeInfo [] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo(
                ATTRIBUTE_ID_RESOLVE_REQUIRED, 
                FormattingModeUtil.getXmlElementAttributeFormattingMode(), 
                "resolveRequired",
                false),
            new AttributeInfo(
                ATTRIBUTE_ID_RESUBSCRIPTION_LIST, 
                FormattingModeUtil.getTraditionalAutoFormattingMode(), 
                "resubscriptionList",
                false, 
                new Resubscription(), 
                Schema.Datatype.SEQUENCE)
        };

        #endregion Static Members
        #region ctor

        /// <summary>
        /// Returns the descriptor for id 0 or 1 and null for any other id. The access and
        /// manipulate methods throw for those same ids.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch(id)
            {
                case ATTRIBUTE_ID_RESOLVE_REQUIRED:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED];

                case ATTRIBUTE_ID_RESUBSCRIPTION_LIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST];
                        
                default:
                    return ( AttributeInfo ) null;    
            }
        }
        /// <summary>
        /// Constructs a <c>ResubscriptionRequest</c> with default properties.
        /// </summary>
        public ResubscriptionRequest()
        {
            init();
        }
        #endregion ctor


        /// <summary>
        /// Cloning is not supported for <c>ResubscriptionRequest</c> objects.
        /// </summary>
        public object Clone()
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// Sets this object to have default values.
        /// </summary>
        public void reset()
        {
            init();
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Because the flag is a value type, the manipulator's result must be stored back, or a
            // value it produces would be lost. The list reference is not reassigned, so whatever
            // the manipulator does acts on the existing d_resubscriptionList.
            d_resolveRequired = manip.manipulateAttribute(d_resolveRequired,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
            manip.manipulateAttribute(d_resubscriptionList,ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
            return SUCCESS;
        }

        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_REQUIRED:
                    d_resolveRequired = manip.manipulateAttribute(
                        d_resolveRequired,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
                break;

                case ATTRIBUTE_ID_RESUBSCRIPTION_LIST:
                    manip.manipulateAttribute(
                        d_resubscriptionList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
                break;

                default:
                    // Ids other than 0 and 1 raise ArgumentException here, whereas
                    // LookupAttributeInfo returns null for them.
                    throw new System.ArgumentException("Invalid attributeid: " + attributeId);
            }
            return SUCCESS;
        }

        public void setResolveRequired(bool value)
        {
            d_resolveRequired=value;
        }

        public int AccessAttribute( AttributeVisitor visitor, int attributeId)
        {
            switch(attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_REQUIRED:
                    visitor.visitAttribute(
                        d_resolveRequired,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
                    break;

                case ATTRIBUTE_ID_RESUBSCRIPTION_LIST:
                    visitor.visitAttribute(
                        d_resubscriptionList,
                        ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
                    break;

                default:
                    throw new System.ArgumentException("Invalid attributeid: "+ attributeId);
            }
            return SUCCESS;
        }

        /// <summary>
        /// Visits the flag before the list, which is the same order as ATTRIBUTE_INFO_ARRAY.
        /// </summary>
        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(
                d_resolveRequired,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
            visitor.visitAttribute(
                d_resubscriptionList,
                ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);

            return SUCCESS;
        }

        public bool resolveRequired()
        {
            return d_resolveRequired;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller adds entries to the message
        /// directly. After reset, a reference obtained earlier no longer points at the message's
        /// list.
        /// </summary>
        public ArrayList resubscriptionList()
        {
            return d_resubscriptionList;
        }

        private void init()
        {
            d_resolveRequired = false;
            // A new list is created rather than the old one being cleared, so a list handed out
            // earlier by resubscriptionList keeps its contents after reset.
            d_resubscriptionList = new System.Collections.ArrayList();
        }

        private bool d_resolveRequired;
        private System.Collections.ArrayList d_resubscriptionList;
    }
}
