/*
 * Carries a single attribute, a list of 64-bit stream handles, in the form the codec expects from
 * an IEncodableSequence. Attribute id 0 is the only id served: LookupAttributeInfo answers null
 * for any other id, while the single-attribute manipulate and access calls throw
 * ArgumentException. The codec fills the list in place through a manipulator and reads it through
 * a visitor. Callers read or replace it through the accessor pair.
 */
using System;
using System.Collections.Generic;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;
using static Talrotrolp.Bravelor.Schema;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.SubscriptionManagement
{
    internal sealed class Close : IEncodableSequence
    {
        public const int NUM_ATTRIBUTES = 1;
        private const int ATTRIBUTE_INDEX_STREAMHANDLELIST = 0;

        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0,1,"streamHandleList",false,0L,Datatype.INT64)
        };

        private const int ATTRIBUTE_ID_STREAMHANDLELIST = 0;

        public const string CLASS_NAME = "Close";

        /// <summary>
        /// Starts as an empty list; setStreamHandleList stores the caller's list itself, so later
        /// edits by the caller show up in what gets encoded.
        /// </summary>
        List<long> d_streamHandleList;

        // Create a sequence with the default initial value for each element.
        //
        public Close()
        {
            init();
        }

        // Define classes for creating copies and resetting.
        //
        public object CreateNewInstance()
        {
            return new Close();
        }

        public void Reset()
        {
            init();
        }

        private void init()
        {
            // Reset gives a new empty list instead of clearing the old one, leaving any list
            // handed out earlier untouched.
            d_streamHandleList = new List<long>();
        }

        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id)
            {
                case ATTRIBUTE_ID_STREAMHANDLELIST:
                    return ATTRIBUTE_INFO_ARRAY[0];
                default:
                    return null;
            }
        }
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            // Passes the list by reference and discards the result, so the manipulator must add
            // decoded handles to this list for them to be kept.
            manip.manipulateAttribute(
                d_streamHandleList, ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            if  (ATTRIBUTE_ID_STREAMHANDLELIST
                == attributeId) {
                manip.manipulateAttribute(d_streamHandleList,
                        ATTRIBUTE_INFO_ARRAY[0]);
            }
            else {
                throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            if (ATTRIBUTE_ID_STREAMHANDLELIST
                == attributeId) {
                visitor.visitAttribute(d_streamHandleList,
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
            visitor.visitAttribute(d_streamHandleList,
                 ATTRIBUTE_INFO_ARRAY[0]);
            return 0;
        }

        public void setStreamHandleList(List<Int64> value)
        {
            d_streamHandleList = value;
        }

        public List<Int64> streamHandleList()
        {
            // Returns the live list, not a copy, so edits to it change what this object encodes.
            return d_streamHandleList;
        }
    }
}
