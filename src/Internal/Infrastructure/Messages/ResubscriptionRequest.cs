/*
 * Carries a resolveRequired flag and an ArrayList of Resubscription items as a two-attribute
 * encodable sequence. The flag travels by value, so ManipulateAttribute(s) store the manipulator's
 * returned bool, while the list is handed over by reference and never replaced. There is no setter
 * for the list: callers add Resubscription objects to the ArrayList returned by
 * resubscriptionList(). Every method returns the literal 0, and construction and Reset share init.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Client message to communicate list of topics to resubscribe.
    /// </summary>
    sealed class ResubscriptionRequest : IEncodableSequence
    {
        #region Constants
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_INDEX_RESOLVE_REQUIRED = 0;
        public const int ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST = 1;
        public const int ATTRIBUTE_ID_RESOLVE_REQUIRED = 0;
        public const int ATTRIBUTE_ID_RESUBSCRIPTION_LIST = 1;
        /// <summary>
        /// The list entry pairs the ArrayList with a Resubscription instance and Datatype.SEQUENCE.
        /// Building that instance runs Resubscription's constructor while this class's statics
        /// initialize.
        /// </summary>
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        { 
            new AttributeInfo(ATTRIBUTE_ID_RESOLVE_REQUIRED,
                             1,
                             "resolveRequired",
                             false),
            new AttributeInfo(ATTRIBUTE_ID_RESUBSCRIPTION_LIST,
                             0,
                             "resubscriptionList",
                             false,
                             new Resubscription(),
                             Datatype.SEQUENCE)
        };
        public const string CLASS_NAME = "ResubscriptionRequest";
        #endregion

        #region LookupAttributeInfo
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_RESOLVE_REQUIRED:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED];
                case ATTRIBUTE_ID_RESUBSCRIPTION_LIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST];
                default:
                    // Returns null for ids other than 0 and 1, whereas the access and manipulate
                    // methods throw ArgumentException.
                    return null;
            }
        }
        #endregion

        #region Constructors
        public ResubscriptionRequest()
        {
            init();
        }
        #endregion

        #region CreateNewInstance
        public object CreateNewInstance()
        {
            return new ResubscriptionRequest();
        }
        #endregion

        #region Reset
        public void Reset()
        {
            init();
        }
        #endregion

        #region ManipulateAttributes
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            d_resolveRequired = manip.manipulateAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
            // The return value is dropped, so the manipulator's work has to go into this same
            // ArrayList.
            manip.manipulateAttribute(d_resubscriptionList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
            return 0;
        }
        #endregion

        #region ManipulateAttribute
        /// <summary>
        /// Id 0 stores the manipulator's returned bool; id 1 passes the list and keeps the same
        /// object.
        /// </summary>
        public int ManipulateAttribute(AttributeManipulator manip, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_REQUIRED:
                    d_resolveRequired = manip.manipulateAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
                    break;
                case ATTRIBUTE_ID_RESUBSCRIPTION_LIST:
                    manip.manipulateAttribute(d_resubscriptionList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        #endregion

        #region setResolveRequired
        public void setResolveRequired(bool value)
        {
            d_resolveRequired = value;
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            // The doubled braces print a literal '{', and the bool field prints as 'True' or
            // 'False'.
            builder.Append(String.Format("{0} = {{ resolveRequired: '{1}' ",
                           ResubscriptionRequest.CLASS_NAME,
                           d_resolveRequired));
            builder.Append("ResubscriptionList = '{ ");
            for (int i = 0; i < d_resubscriptionList.Count; ++i)
            {
                // Every item is cast to Resubscription, so any other object in the ArrayList
                // throws InvalidCastException here.
                Resubscription rs = (Resubscription)d_resubscriptionList[i];
                builder.Append(String.Format("{0}", rs));
                // The separator goes only between items. Example: an empty list with the flag
                // false gives "ResubscriptionRequest = { resolveRequired: 'False'
                // ResubscriptionList = '{  }' } ".
                if (i < d_resubscriptionList.Count - 1)
                    builder.Append(", ");
            }
            builder.Append(" }'");
            builder.Append(" } ");

            return builder.ToString();
        }
        #endregion

        #region AccessAttribute
        /// <summary>
        /// Hands the flag's current value and the list reference to the visitor; unknown ids throw
        /// ArgumentException.
        /// </summary>
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            switch (attributeId)
            {
                case ATTRIBUTE_ID_RESOLVE_REQUIRED:
                    visitor.visitAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
                    break;
                case ATTRIBUTE_ID_RESUBSCRIPTION_LIST:
                    visitor.visitAttribute(d_resubscriptionList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
                    break;
                default:
                    throw new ArgumentException("Invalid attributeid: " + attributeId);
            }
            return 0;
        }
        #endregion

        #region AccessAttributes
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Visits the flag before the list, in id order.
            visitor.visitAttribute(d_resolveRequired, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESOLVE_REQUIRED]);
            visitor.visitAttribute(d_resubscriptionList, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_RESUBSCRIPTION_LIST]);
            return 0;
        }
        #endregion

        #region Accessors
        public bool resolveRequired()
        {
            return d_resolveRequired;
        }
        /// <summary>
        /// Returns the live ArrayList rather than a copy.
        /// </summary>
        public System.Collections.ArrayList resubscriptionList()
        {
            return d_resubscriptionList;
        }
        #endregion

        #region Private
        #region init
        private void init()
        {
            d_resolveRequired = false;
            // Creates a new list each time, so Reset detaches a list obtained earlier from
            // resubscriptionList() instead of emptying it.
            d_resubscriptionList = new System.Collections.ArrayList();
        }
        #endregion

        #region Attributes
        bool d_resolveRequired;
        System.Collections.ArrayList d_resubscriptionList; //<Resubscription>
        #endregion
        #endregion
    }
}
