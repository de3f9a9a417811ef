/*
 * Wraps a list of ResubscribeEntry sequences as a one-attribute encodable sequence. The codec
 * reaches the list through AccessAttribute(s) and ManipulateAttribute(s), which all hand over the
 * same List object. Most members are virtual, so a subclass can change how the attribute is
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;
using Array = System.Array;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Resubscribe.CLASS_NAME", Justification="Maintaining compatibility with C++ client library")]
    class Resubscribe : IEncodableSequence
    {
        #region Constants

        public const int NUM_ATTRIBUTES = 1;
        [SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        public readonly static AttributeInfo[] ATTRIBUTE_INFO_ARRAY = 
        {
            new AttributeInfo(ATTRIBUTE_ID_LIST, 0, "list", false, new ResubscribeEntry(), Datatype.SEQUENCE)
        };

        public const int ATTRIBUTE_ID_LIST = 0;
        public const int ATTRIBUTE_INDEX_LIST = 0;

        public const string CLASS_NAME = "Resubscribe";
        #endregion

        public Resubscribe() { init(); }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public virtual void Reset()
        {
            init();
        }

        /// <summary>
        /// Builds a new list each time, so after Reset a list taken earlier from list() is left
        /// untouched and no longer tied to this object.
        /// </summary>
        private void init()
        {
            d_list = new List<ResubscribeEntry>();
        }

        /// <summary>
        /// Returns the live list, not a copy. Because there is no setter, callers and the codec add
        /// entries through this reference.
        /// </summary>
        public List<ResubscribeEntry> list()
        {
            return d_list;
        }

        public object CreateNewInstance()
        {
            return new Resubscribe();
        }

        /// <summary>
        /// Unknown ids give null here, whereas AccessAttribute and ManipulateAttribute throw
        /// ArgumentException for them.
        /// </summary>
        public virtual AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_LIST:
                    return ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST];
                default:
                    break;
            }
            return null;
        }

        public virtual int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if(attributeId == ATTRIBUTE_ID_LIST)
            {
                visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            }
            else
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            return Codec.Encodable.Constants.RC_SUCCESS; ;
        }

        public virtual int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return Codec.Encodable.Constants.RC_SUCCESS; ;
        }

        public virtual int ManipulateAttribute(AttributeManipulator manipulator, int attributeId)
        {
            if (attributeId == ATTRIBUTE_ID_LIST)
            {
                // The list is passed by reference and never reassigned, so the manipulator's
                // changes have to go into this list object.
                manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            }
            else
                throw new ArgumentException("Invalid attributeid: " + attributeId);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        public virtual int ManipulateAttributes(AttributeManipulator manipulator)
        {
            manipulator.manipulateAttribute(d_list, ATTRIBUTE_INFO_ARRAY[ATTRIBUTE_INDEX_LIST]);
            return Codec.Encodable.Constants.RC_SUCCESS;
        }

        // Data
        List<ResubscribeEntry> d_list; // Sequence[]
    }
}
