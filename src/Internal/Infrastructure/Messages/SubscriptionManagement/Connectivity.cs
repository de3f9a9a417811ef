/*
 * Wraps a list of Reachable sequences as the single attribute of an encodable sequence, so the
 * codec can walk or fill it through visitors and manipulators using attribute id 0. Its attribute
 * info carries a new Reachable instance and the SEQUENCE datatype, because each element is itself
 * a sequence. Outside the codec calls, the list is read or swapped through the accessors, and
 * ToString renders it as text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Connectivity : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        private const int ATTRIBUTE_INDEX_REACHABLELIST = 0;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0,0,"reachableList",false,
                new Reachable(),Datatype.SEQUENCE)
        };

        private const int ATTRIBUTE_ID_REACHABLELIST = 0;

        public const string  CLASS_NAME = "Connectivity";

        /// <summary>
        /// Empty after construction and Reset; it otherwise holds whatever list setReachableList
        /// supplies, shared with the caller rather than copied.
        /// </summary>
        List<Reachable> d_reachableList;

        // Create a sequence with the default initial value for each element.
        //
        public Connectivity()
        {
            init();
        }

        // Define classes for creating copies and resetting.
        //
        public object CreateNewInstance()
        {
            return new Connectivity();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            d_reachableList = new List<Reachable>();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_REACHABLELIST:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    return null;
            }
        }

        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // The list is handed over by reference and the result is dropped, so decoded Reachable
            // items are kept only if they are added to this list.
            manip.manipulateAttribute(
                d_reachableList, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            if  (ATTRIBUTE_ID_REACHABLELIST
                == attributeId) {
                manip.manipulateAttribute(d_reachableList,
                        ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                // Any id other than 0 is rejected here, whereas LookupAttributeInfo answers null
                // for the same ids.
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (ATTRIBUTE_ID_REACHABLELIST
                == attributeId) {
                visitor.visitAttribute(d_reachableList,
                        ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttributes(AttributeVisitor visitor)
        {
            visitor.visitAttribute(d_reachableList,
                 ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }
        public void setReachableList(List<Reachable> value)
        {
            d_reachableList = value;
        }

        /// <summary>
        /// Returns the live list, so adding or removing items through it changes this object
        /// directly.
        /// </summary>
        public List<Reachable> reachableList()
        {
            return d_reachableList;
        }

        /// <summary>
        /// Concatenates each Reachable's own text inside brackets with no separator: two items give
        /// "[a][b]" and an empty list gives an empty string. The foreach needs a non-null list.
        /// </summary>
        public override string ToString()
        {
           StringBuilder buffer = new StringBuilder();
           foreach (Reachable reachable in d_reachableList)
           {
                buffer.Append(String.Format("[{0}]", reachable));
           }
           return buffer.ToString();
        }
    }
}
