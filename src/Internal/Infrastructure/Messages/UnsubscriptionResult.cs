using System;
using System.Text;
using Talrotrolp.Bravelor.Internal.Infrastructure.Codec.Encodable;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages
{
    /// <summary>
    /// Encodable pair sent back for an unsubscribe. The attribute ids and their indexes into
    /// ATTRIBUTE_INFO_ARRAY are the same numbers, 0 and 1. Keep the constants, the array and every
    /// switch below in step when adding an attribute.
    /// </summary>
    internal class UnsubscriptionResult : IEncodableSequence {
        public const int NUM_ATTRIBUTES = 2;
        public const int ATTRIBUTE_ID_RESULTCODE = 0;
        public const int ATTRIBUTE_ID_SUBSCRIPTION_HANDLE = 1;
        public const int ATTRIBUTE_INDEX_RESULTCODE = 0;
        public const int ATTRIBUTE_INDEX_SUBSCRIPTION_HANDLE = 1;

        /// <summary>
        /// Array order must match the attribute ids, because every accessor indexes the array by
        /// id.
        /// </summary>
        public static readonly AttributeInfo[] ATTRIBUTE_INFO_ARRAY = {
            new AttributeInfo(0,0,"resultCode",false),
            new AttributeInfo(1,1,"subscriptionHandle",false)
        };

        public const string CLASS_NAME = "UnsubscriptionResult";

        private ResultCode d_resultCode;
        private long d_subscriptionHandle;

        /// <summary>
        /// Returns null for an unknown id instead of throwing, unlike ManipulateAttribute and
        /// AccessAttribute.
        /// </summary>
        public AttributeInfo LookupAttributeInfo(int id)
        {
            switch (id) {
                case 0:
                    return ATTRIBUTE_INFO_ARRAY[0];
                case 1:
                    return ATTRIBUTE_INFO_ARRAY[1];
                default:
                    return null;
            }
        }

        // Create a sequence with the default initial value for each element.
        //
        public UnsubscriptionResult()
        {
            init();
        }

        // Define classes for creating copies and resetting.
        //
        public object CreateNewInstance()
        {
            return new UnsubscriptionResult();
        }

        public void Reset()
        {
            init();
        }

        // DEFINE ATTRIBUTE MANIPULATORS FOR EVERY ATTRIBUTE
        // [ BEGIN GENERATED: Sequence and ENUM Manipulators 2 ]

        // Manipulate all the attributes in this sequence, supplying each
        // attribute's information and value to the specified 'manip'.
        // 'manip' must provide the following methods:
        //..
        // int Manipulate(subscriptionHandle, AttributeInfo)
        // int Manipulate(resultCode, AttributeInfo)
        //..
        public int ManipulateAttributes(AttributeManipulator manip)
        {
            manip.manipulateAttribute(d_resultCode,
                    ATTRIBUTE_INFO_ARRAY[0]);
            // The manipulator returns the new value for the handle, so it must be stored back. A
            // long is passed by value and cannot be changed in place.
            d_subscriptionHandle = manip.manipulateAttribute(
                    d_subscriptionHandle,
                    ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }

        // Manipulate the attribute from this sequence having the specified
        // 'attributeId' using the specified 'manip'.
        // 'manip' must provide either
        //..
        // int Manipulate(subscriptionHandle, AttributeInfo[1])
        // -or-
        // int Manipulate(resultCode, AttributeInfo[0])
        //..
        // depending on whether the specified 'attributeId' selects the
        // 'subscriptionHandle' or 'resultCode' attribute of this object.
        //
        // Return 0.  Throw 'ArgumentException' unless
        // '0 <= attributeId <= 1'.
        //
        public int ManipulateAttribute(AttributeManipulator manip,
                                       int attributeId)
        {
            switch (attributeId) {
                case 0: {
                        manip.manipulateAttribute(d_resultCode,
                                                  ATTRIBUTE_INFO_ARRAY[0]);
                        break;
                }
                case 1: {
                        d_subscriptionHandle
                            = manip.manipulateAttribute(
                                d_subscriptionHandle,
                                ATTRIBUTE_INFO_ARRAY[1]);
                        break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                            attributeId);
            }
            return 0;
        }

        // Set the value of the 'subscriptionHandle' attribute of this 
        // object to the specified 'subscriptionHandle'.
        //
        public void setSubscriptionHandle(Int64 subscriptionHandle)
        {
            d_subscriptionHandle = subscriptionHandle;
        }

        // Set the value of the 'resultCode' attribute of this object
        // to the specified 'resultCode'.
        //
        public void setResultCode(ResultCode resultCode)
        {
           d_resultCode = resultCode;
        }
        // [ END GENERATED: Sequence and ENUM Manipulators 2 ]

        // DEFINE ATTRIBUTE ACCESSORS FOR EVERY ATTRIBUTE
        // [ BEGIN GENERATED: Sequence and ENUM Accessors ]

        // Invoke the specified 'visitor' with the
        // specified 'attributeId', supplying all the
        // properties of the attribute with the specified 'attributeId' in
        // this object.
        // Throw 'ArgumentException' unless '0 <= attributeId <= 1'.
        //
        //   +-------------------+---+---------------+--------------+
        //   | Attribute Name    |id | Type          | ConstantName |
        //   +-------------------+---+---------------+--------------+
        //   | resultCode        | 0 | ResultCode    |              |
        //   | subscriptionHandle| 1 | int64_t       |              |
        //   +-------------------+---+---------------+--------------+
        //..
        // 'visitor' shall expose the following.
        //..
        // int Apply(long subscriptionHandle, AttributeInfo)
        // int Apply(resultCode, AttributeInfo)
        //..
        // depending on whether the 'subscriptionHandle' or 'resultCode' attributes
        // are dispatched.
        //
        // Return 0.
        //
        public int AccessAttribute(AttributeVisitor visitor, int attributeId)
        {
            // The ids here must match the table above: 0 is resultCode and 1 is
            // subscriptionHandle.
            switch (attributeId) {
                case 0: {
                        visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[0]);
                        break;
                }
                case 1: {
                         visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[1]);
                        break;
                }
                default:
                    throw new ArgumentException("Invalid attributeid: " +
                        attributeId);
            }
            return 0;
        }

        // Invoke the specified 'visitor' twice supplying all the attributes,
        // 'resultCode' and 'subscriptionHandle', of this object in turn.
        // The behavior of 'visitor' is expressed as follows:
        //..
        // int Apply(long subscriptionHandle, AttributeInfo)
        // int Apply(resultCode, AttributeInfo)
        //..
        // Return 0.
        //
        public int AccessAttributes(AttributeVisitor visitor)
        {
            // Attributes are visited in id order, resultCode first, then subscriptionHandle.
            visitor.visitAttribute(d_resultCode, ATTRIBUTE_INFO_ARRAY[0]);
            visitor.visitAttribute(d_subscriptionHandle, ATTRIBUTE_INFO_ARRAY[1]);
            return 0;
        }
        // [ END GENERATED: Sequence and ENUM Accessors ]
    
        // Return the value of the 'subscriptionHandle' attribute of this 
        // object.
        //
        public Int64 subscriptionHandle()
        {
            return d_subscriptionHandle;
        }

        // Return the value of the 'resultCode' attribute of this object.
        //
        public ResultCode resultCode()
        {
            return d_resultCode;
        }
    
        /// <summary>
        /// Shared by the constructor and Reset. After either, the handle is 0 and the result code
        /// is a fresh default ResultCode.
        /// </summary>
        public void init()
        {
            d_subscriptionHandle = 0;
            d_resultCode = new ResultCode();
        }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            // Output has the form "UnsubscriptionResult for SubscriptionHandle = '5' ResultCode =
            // '...' ". Each part ends with a space.
            buffer.Append(String.Format("UnsubscriptionResult for SubscriptionHandle = '{0}' ", d_subscriptionHandle));
            buffer.Append(String.Format("ResultCode = '{0}' ", d_resultCode));
            return buffer.ToString();
        }
    }
}
